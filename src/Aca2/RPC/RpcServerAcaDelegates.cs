using System;

namespace MiteRia.Aca2.RPC
{
    /// <summary>
    /// Callback signatures the native RPC server calls for the ACA2 API. Lists handed back to the
    /// server are native memory it frees (CoTaskMem), with their counts; lists it hands in are
    /// native arrays with their counts.
    /// </summary>
    public class RpcServerAcaDelegates
    {
        public delegate CALRINO_ACAAPI_STATUS GetAca2ApiVersionDelegate(ref UInt32 _major, ref UInt32 _minor);
        public delegate CALRINO_ACAAPI_STATUS GetAca2CapabilitiesDelegate(ref UInt32 _sceneCount, ref IntPtr _sceneList, ref UInt32 _eventCount, ref IntPtr _eventList);
        /// <summary>
        /// The names come back as arrays of GuidToNameMapping records.
        /// </summary>
        public delegate CALRINO_ACAAPI_STATUS GetAca2DetectorToNameMapDelegate(ref UInt32 _sceneCount, ref IntPtr _sceneNames, ref UInt32 _eventCount, ref IntPtr _eventNames);
        /// <summary>
        /// The header's result count tells how many AcaDetectorResult records the list holds.
        /// </summary>
        public delegate CALRINO_ACAAPI_STATUS GetAca2NotificationAsyncDelegate(UInt64 _clientId, ref AcaDetectorReportsHeader _report, ref IntPtr _resultList);
        public delegate CALRINO_ACAAPI_STATUS CancelAca2NotificationAsyncDelegate(UInt64 _clientId);
        public delegate CALRINO_ACAAPI_STATUS StartAca2SoundDetectDelegate(UInt64 _clientId, UInt32 _sceneCount, IntPtr _sceneList, UInt32 _eventCount, IntPtr _eventList);
        public delegate CALRINO_ACAAPI_STATUS StopAca2SoundDetectDelegate(UInt64 _clientId);
        public delegate CALRINO_ACAAPI_STATUS DisconnectAca2ClientDelegate(UInt64 _clientId);
    }
}
