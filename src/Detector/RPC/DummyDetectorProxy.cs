/*
 * Implements the detector proxy with no detector support. Every detector operation logs its entry
 * and its identifying arguments at info level, then returns
 * CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED. Only Init does other work: it logs at verbose
 * level and calls the base class's InitializeDelegates. The wrapper given to the constructor goes
 * to DetectorProxyBase unchanged, and no method here uses it directly. No ref parameter is ever
 * assigned, so callers get back exactly the values they passed in.
 */
using System;
using MiteRia.Logger;

namespace MiteRia.Detector.RPC
{
    public class DummyDetectorProxy: DetectorProxyBase
    {
        /// <summary>
        /// Passes the wrapper straight to DetectorProxyBase; this class keeps no state of its own.
        /// </summary>
        public DummyDetectorProxy(IRpcServerDetectorWrapper _rpcServerDetectorWrapper)
            :base(_rpcServerDetectorWrapper)
        {
        }

        /// <summary>
        /// Logs at verbose level rather than info, unlike the operation overrides, and the log is
        /// written before the base class's InitializeDelegates runs.
        /// </summary>
        public override void Init()
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Initializing detector proxy.", ServiceLogComponentsMask.AudioService);
            InitializeDelegates();
        }

        /// <summary>
        /// Leaves _major and _minor untouched, so a caller that reads them after this call sees its
        /// own initial values; check the returned status before using them.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS GetApiVersion(ref uint _major, ref uint _minor)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        /// <summary>
        /// Neither _detectorsCount nor _supportedDetectorsArray is assigned, so a null array passed
        /// in stays null and the count keeps whatever value the caller set.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS GetSupportedDetectors(ref uint _detectorsCount, ref Guid[] _supportedDetectorsArray)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        public override CALRINO_DETECTORAPI_STATUS RegisterForDetectorNotifications(Guid _appId, Guid _detectorId)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Entry. App id: {_appId}, detector id: {_detectorId}", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        public override CALRINO_DETECTORAPI_STATUS UnregisterForDetectorNotifications(Guid _appId, Guid _detectorId)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Entry. App id: {_appId}, detector id: {_detectorId}", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        /// <summary>
        /// Returns at once with the not-supported status instead of waiting for a notification, and
        /// leaves _detectorId and _detectorEngineStatus as passed in.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS GetNotificationDataAsync(Guid _appId, ref Guid _detectorId, ref Calrino_Detector_Engine_Status _detectorEngineStatus)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Entry. App id: {_appId}", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        public override CALRINO_DETECTORAPI_STATUS CancelGetNotificationDataAsync(Guid _appId)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Entry. App id: {_appId}", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        /// <summary>
        /// Only the identifying arguments are logged; _paramSize and _paramValue are neither read
        /// nor set.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS GetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, ref uint _paramSize, ref byte[] _paramValue)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Entry. Detector id: {_detectorId}," +
                                                       $" detector module type: {_targetModuleType}," +
                                                       $" parameter id: {_paramId},", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        /// <summary>
        /// The size is logged, but the memory behind _paramValue is never read, so IntPtr.Zero and
        /// any size are handled alike.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS SetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, uint _paramSize, IntPtr _paramValue)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Entry. Detector id: {_detectorId}," +
                                                       $" detector module type: {_targetModuleType}," +
                                                       $" parameter id: {_paramId}," +
                                                       $" parameter size: {_paramSize}", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        /// <summary>
        /// No detector is created, so a later DeinstantiateDetector for the same ids also reports
        /// not supported rather than a missing instance.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS InstantiateDetector(Guid _appId, Guid _detectorId)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Entry app id: {_appId}, detector id: {_detectorId}", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }

        public override CALRINO_DETECTORAPI_STATUS DeinstantiateDetector(Guid _appId, Guid _detectorId)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Entry app id: {_appId}, detector id: {_detectorId}", ServiceLogComponentsMask.AudioService);
            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
        }
    }
}
