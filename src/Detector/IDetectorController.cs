namespace MiteRia.Detector
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Controls and manages the detectors
    /// </summary>
    public interface IDetectorController
    {
        /// <summary>
        /// Initializes the detector controller
        /// </summary>
        bool Initialize();

        /// <summary>
        /// Gets the supported detectors
        /// </summary>
        /// <param name="_supportedDetectors"> The supported detectors </param>
        CALRINO_DETECTORAPI_STATUS GetSupportedDetectors(ref List<Guid> _supportedDetectors);

        /// <summary>
        /// Registers for detector notifications
        /// </summary>
        /// <param name="_appId"> The application id </param>
        /// <param name="_detectorId"> The detector id </param>
        void RegisterForDetectorNotifications(Guid _appId, Guid _detectorId);

        /// <summary>
        /// Unregisters for detector notifications
        /// </summary>
        /// <param name="_appId"> The application id </param>
        /// <param name="_detectorId"> The detector id </param>
        void UnregisterForDetectorNotifications(Guid _appId, Guid _detectorId);

        /// <summary>
        /// Waits for detector notification data 
        /// </summary>
        /// <param name="_appId"> The application id </param>
        /// <param name="_detectorId"> The detector id </param>
        /// <param name="_detectorEngineStatus"> The detector engine status </param>
        /// <returns> The calrino detectorapi status </returns>
        CALRINO_DETECTORAPI_STATUS WaitForNotificationData(Guid _appId, ref Guid _detectorId, ref Calrino_Detector_Engine_Status _detectorEngineStatus);

        /// <summary>
        /// Cancels waiting for detector notification data
        /// </summary>
        /// <param name="_appId"> The application id </param>
        /// <returns> The calrino detectorapi status </returns>
        CALRINO_DETECTORAPI_STATUS CancelWaitForNotificationData(Guid _appId);

        /// <summary>
        /// Gets a detector parameter 
        /// </summary>
        /// <param name="_detectorId"> The detector id </param>
        /// <param name="_targetModuleType"> The detector module type </param>
        /// <param name="_paramId"> The parameter id </param>
        /// <param name="_paramValue"> The parameter value </param>
        /// <returns> The calrino detectorapi status </returns>
        CALRINO_DETECTORAPI_STATUS GetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, ref byte[] _paramValue);

        /// <summary>
        /// Sets a detector parameter 
        /// </summary>
        /// <param name="_detectorId"> The detector id </param>
        /// <param name="_targetModuleType"> The detector module type </param>
        /// <param name="_paramId"> The parameter id </param>
        /// <param name="_paramValue"> The parameter value </param>
        /// <returns> The calrino detectorapi status </returns>
        CALRINO_DETECTORAPI_STATUS SetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, byte[] _paramValue);

        /// <summary>
        /// Instantiates a detector 
        /// </summary>
        /// <param name="_appId"> The application id </param>
        /// <param name="_detectorId"> The detector id </param>
        /// <returns> The calrino detectorapi status </returns>
        CALRINO_DETECTORAPI_STATUS InstantiateDetector(Guid _appId, Guid _detectorId);

        /// <summary>
        /// Deinstantiates a detector 
        /// </summary>
        /// <param name="_appId"> The application id </param>
        /// <param name="_detectorId"> The detector id </param>
        /// <returns> The calrino detectorapi status </returns>
        CALRINO_DETECTORAPI_STATUS DeinstantiateDetector(Guid _appId, Guid _detectorId);

        /// <summary>
        /// Clean up
        /// </summary>
        void Cleanup();
    }
}
