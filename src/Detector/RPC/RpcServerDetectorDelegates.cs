using System;

namespace MiteRia.Detector.RPC
{
    /// <summary>
    /// Callback signatures the native RPC server calls into. The parameter order and the ref or
    /// value form of each one decide how the native side marshals it. Changing either breaks the
    /// binding for that call.
    /// </summary>
    public class RpcServerDetectorDelegates
    {
        public delegate CALRINO_DETECTORAPI_STATUS GetApiVersionDelegate(ref UInt32 _major, ref UInt32 _minor);
        /// <summary>
        /// The Guid array comes back as native memory the caller frees (CoTaskMem), since the
        /// runtime cannot marshal a ref array back to native code. The count must stay consistent
        /// with it.
        /// </summary>
        public delegate CALRINO_DETECTORAPI_STATUS GetSupportedDetectorsDelegate(ref UInt32 _detectorsCount, ref IntPtr _supportedDetectorsArray);
        public delegate CALRINO_DETECTORAPI_STATUS RegisterForDetectorNotificationsDelegate(Guid _appId, Guid _detectorId);
        public delegate CALRINO_DETECTORAPI_STATUS UnregisterForDetectorNotificationsDelegate(Guid _appId, Guid _detectorId);
        public delegate CALRINO_DETECTORAPI_STATUS GetNotificationDataAsyncDelegate
            (Guid _appId, ref Guid _detectorId, ref Calrino_Detector_Engine_Status _detectorEngineStatus);
        public delegate CALRINO_DETECTORAPI_STATUS CancelGetNotificationDataAsyncDelegate(Guid _detectorId);
        /// <summary>
        /// The size and the byte buffer are both passed by reference, so a handler that fills the
        /// buffer should report its length through the size. The buffer comes back as native
        /// memory the caller frees (CoTaskMem), like the detectors array above.
        /// </summary>
        public delegate CALRINO_DETECTORAPI_STATUS GetParameterDelegate(Guid _detectorId, DetectorModuleType _targetModuleType, 
            UInt32 _paramId, ref UInt32 _paramSize, ref IntPtr _paramValue);
        /// <summary>
        /// SetParameter gets the value as a raw pointer plus a size, unlike GetParameter's managed
        /// byte array. Reading it needs marshalling by that size.
        /// </summary>
        public delegate CALRINO_DETECTORAPI_STATUS SetParameterDelegate(Guid _detectorId, DetectorModuleType _targetModuleType,
            UInt32 _paramId, UInt32 _paramSize, IntPtr _paramValue);
        public delegate CALRINO_DETECTORAPI_STATUS InstantiateDetectorDelegate(Guid _appId, Guid _detectorId);
        public delegate CALRINO_DETECTORAPI_STATUS DeinstantiateDetectorDelegate(Guid _appId, Guid _detectorId);
    }
}
