namespace MiteRia.Detector
{
    using static MiteRia.DetectionVerification.DvdTypes;
    using MiteRia.Detector.DetectorClient;


    /// <summary>
    /// Detection verification dispatcher interface. 
    /// Implemented by Detection Verification Wrapper
    /// Implements by Detectors Manager
    /// 
    /// Responses to detection verification updates.
    /// </summary>
    public interface IVerificationDispatcher
    {
        /// <summary>
        /// Handles the status of new detection.
        /// </summary>
        /// <param name="_detectorStatus">The detector status.</param>
        void HandleNewStatus(Calrino_DV_Detector_Status _detectorStatus);

        /// <summary>
        /// Adds the handler.
        /// </summary>
        /// <param name="_verificationHandler">The verification handler.</param>
        void AddHandler(IVerificationHandler _verificationHandler);

        /// <summary>
        /// Removes the handler.
        /// </summary>
        /// <param name="_verificationHandler">The verification handler.</param>
        void RemoveHandler(IVerificationHandler _verificationHandler);
    }
}
