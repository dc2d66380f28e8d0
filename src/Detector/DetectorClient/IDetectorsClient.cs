namespace MiteRia.Detector.DetectorClient
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;
    using static MiteRia.DetectionVerification.DvdTypes;

    /// <summary>
    /// IDetectorsClient  interface.
    ///     This interface provides an abstraction layer for the detector client
    ///     
    ///     --- Client-Service Flow ---
    /// 1. Client opens new RPC session (ClientId in future).
    /// 2. Client request to register for getting notification from detector (one or more).
    /// 3. Client call WaitForNotificationData - blocking call until some NotificationType received
    /// 4. detector client wait for data from SST/MEE
    /// 5. Callback is invoked, handle and than WaitForNotificationData again
    /// 6. Client shut out RPC session.
    /// 
    /// </summary>
    public interface IDetectorsClient : IDisposable
    {
        /// <summary>
        /// Registers for detector notifications.
        /// </summary>
        /// <param name="_detectorId">The detector identifier.</param>
        void RegisterForDetectorNotifications(Guid _detectorId);
        /// <summary>
        /// Unregisters for detector notifications.
        /// </summary>
        /// <param name="_detectorId">The detector identifier.</param>
        void UnregisterForDetectorNotifications(Guid _detectorId);

        /// <summary>
        /// Waits for notification data.
        /// </summary>
        /// <param name="_detectorId">The detector identifier.</param>
        /// <param name="_detectorEngineStatus">The notification data.</param>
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
        /// <summary>
        /// Gets the armed detectors.
        /// </summary>
        /// <returns>
        /// List of all armed detectors
        /// </returns>
        HashSet<Guid> GetArmedDetectors();
        /// <summary>
        /// Determines whether the specified _detector identifier is armed.
        /// </summary>
        /// <param name="_detectorId">The _detector identifier.</param>
        /// <returns>
        /// returns true if the specified _detector identifier is armed, otherwise returns false.
        /// </returns>
        bool IsArmed(Guid _detectorId);
        /// <summary>
        /// Saves the detector armed state.
        /// </summary>
        /// <param name="_detectorId">The _detector identifier.</param>
        /// <param name="_armState">if set to <c>true</c> [arm state].</param>
        void SaveArmedState(Guid _detectorId, bool _armState);
    }

}
