namespace MiteRia.Detector.DetectorClient
{
    using System;
    using static MiteRia.DetectionVerification.DvdTypes;

    /// <summary>
    /// IDetectorsClientStatusReporter interface
    /// This interface provides an abstraction layer for the detector client status
    /// </summary>
    public interface IDetectorsClientStatusReporter : IVerificationHandler
    {
        /// <summary>
        /// Registers the specified identifier.
        /// </summary>
        /// <param name="_detectorId">The _detector identifier.</param>
        void Register(Guid _detectorId);
        /// <summary>
        /// Unregisters the specified identifier.
        /// </summary>
        /// <param name="_detectorId">The _detector identifier.</param>
        void Unregister(Guid _detectorId);
        /// <summary>
        /// Waits for notification data.
        /// </summary>
        /// <param name="_detectorId">The detector identifier.</param>
        /// <param name="_detectorEngineStatus">The detector engine status.</param>
        /// <returns>
        /// CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_REPORT on success, 
        /// CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_PROCESSING_TERMINATED if processing needs to be stopped,
        /// and CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE on failure.
        /// </returns>
        CALRINO_DETECTORAPI_STATUS WaitForNotificationData(ref Guid _detectorId, ref Calrino_Detector_Engine_Status _detectorEngineStatus);

        /// <summary>
        /// Cancels the wait for notification.
        /// </summary>
        /// <returns>Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code</returns>
        CALRINO_DETECTORAPI_STATUS CancelWaitForNotificationData();
    }

}
