namespace MiteRia.Detector.RPC
{
    using System;

    /// <seealso cref="System.IDisposable" />
    public interface IRpcDetectorProxy : IDisposable
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Init();

        /// <summary>
        /// Gets the API version.
        /// </summary>
        /// <param name="_major">The major.</param>
        /// <param name="_minor">The minor.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS GetApiVersion(ref uint _major, ref uint _minor);

        /// <summary>
        /// Gets the supported detectors.
        /// </summary>
        /// <param name="_detectorsCount">The detectors count.</param>
        /// <param name="_supportedDetectorsArray">The supported detectors array.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS GetSupportedDetectors(ref uint _detectorsCount, ref Guid[] _supportedDetectorsArray);

        /// <summary>
        /// Registers for detector notifications.
        /// </summary>
        /// <param name="_appId">The application identifier.</param>
        /// <param name="_detectorId">The detector UUID.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS RegisterForDetectorNotifications(Guid _appId, Guid _detectorId);

        /// <summary>
        /// Unregisters for detector notifications.
        /// </summary>
        /// <param name="_appId">The application identifier.</param>
        /// <param name="_detectorId">The detector UUID.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS UnregisterForDetectorNotifications(Guid _appId, Guid _detectorId);

        /// <summary>
        /// Gets the notification data asynchronous.
        /// </summary>
        /// <param name="_appId">The application identifier.</param>
        /// <param name="_detectorId">The detector UUID.</param>
        /// <param name="_detectorEngineStatus">The notification data.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS GetNotificationDataAsync(Guid _appId, ref Guid _detectorId, ref Calrino_Detector_Engine_Status _detectorEngineStatus);

        /// <summary>
        /// Cancels the get notification data asynchronous.
        /// </summary>
        /// <param name="_appId">The application identifier.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS CancelGetNotificationDataAsync(Guid _appId);

        /// <summary>
        /// Instantiates the detector.
        /// </summary>
        /// <param name="_appId">The application identifier.</param>
        /// <param name="_detectorId">The detector UUID.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS InstantiateDetector(Guid _appId, Guid _detectorId);

        /// <summary>
        /// Deinstantiates the detector.
        /// </summary>
        /// <param name="_appId">The application identifier.</param>
        /// <param name="_detectorId">The detector UUID.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS DeinstantiateDetector(Guid _appId, Guid _detectorId);

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <param name="_detectorId">The detector UUID.</param>
        /// <param name="_targetModuleType">Type of the target module.</param>
        /// <param name="_paramId">The parameter id.</param>
        /// <param name="_paramSize">Size of the parameter.</param>
        /// <param name="_paramValue">The parameter value.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS GetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, UInt32 _paramId,
            ref UInt32 _paramSize, ref byte[] _paramValue);

        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <param name="_detectorId">The detector UUID.</param>
        /// <param name="_targetModuleType">Type of the target module.</param>
        /// <param name="_paramId">The parameter id.</param>
        /// <param name="_paramSize">Size of the parameter.</param>
        /// <param name="_paramValue">The parameter value.</param>
        /// <returns>
        /// Returns CALRINO_DETECTORAPI_STATUS enum if successful, otherwise an error code 
        /// </returns>
        CALRINO_DETECTORAPI_STATUS SetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, UInt32 _paramId,
            UInt32 _paramSize, IntPtr _paramValue);
    }
}
