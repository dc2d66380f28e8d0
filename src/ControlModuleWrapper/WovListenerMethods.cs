/*
 * Declares the ControlModule.dll entry points behind IntelListenerControl. CreateInstance yields
 * an IntelListenerSafeHandle, which the marshaller builds through its parameterless constructor,
 * so release goes to DisposeLpalListener. Every later call takes that handle, and all of them
 * except LCloseAllSessions and LCfg also take a uint process id. Strings cross as UTF-16, and
 * results come back through out parameters or, for LWaitHandle, through the return value.
 */
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper
{
    public class WovListenerMethods
    {

        #region Dll Imports
        [DllImport("ControlModule.dll", EntryPoint = "CreateLpalListenerInstance")]
        public static extern IntelListenerSafeHandle CreateInstance();

        /// <summary>
        /// Takes a raw IntPtr because IntelListenerSafeHandle passes this method as its release
        /// action.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeLpalListener")]
        public static extern void Dispose(IntPtr _listnerHandle);

        [DllImport("ControlModule.dll", EntryPoint = "LCloseAllSessions")]
        public static extern void LCloseAllSessions(IntelListenerSafeHandle _listnerHandle);

        /// <summary>
        /// _enablePreprocessing is marshalled as a 4-byte Win32 BOOL, and the enum _speechMode is
        /// passed as its underlying integer.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "LCreateStream")]
        public static extern void LCreateStream(IntelListenerSafeHandle _listnerHandle, uint _pid, [MarshalAs(UnmanagedType.LPWStr)] string _ppMemoryName, [MarshalAs(UnmanagedType.LPWStr)] string _rawMemoryName, uint _channelsCount, eIntcSpeechMode _speechMode, bool _enablePreprocessing);

        [DllImport("ControlModule.dll", EntryPoint = "LDestroyStream")]
        public static extern void LDestroyStream(IntelListenerSafeHandle _listnerHandle, uint _pid);

        [DllImport("ControlModule.dll", EntryPoint = "LStart")]
        public static extern void LStart(IntelListenerSafeHandle _listnerHandle, uint _pid);

        [DllImport("ControlModule.dll", EntryPoint = "LStop")]
        public static extern void LStop(IntelListenerSafeHandle _listnerHandle, uint _pid);

        /// <summary>
        /// _keyPhraseDetectionSensitivity is passed as a plain uint, with no range check on the
        /// managed side.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "LCfg")]
        public static extern void LCfg(IntelListenerSafeHandle _listnerHandle, bool _stopStreamingOnWup, uint _keyPhraseDetectionSensitivity, [MarshalAs(UnmanagedType.LPWStr)] string _sDataBlobFilePath, [MarshalAs(UnmanagedType.LPWStr)] string _sDataReservedFilePath);

        [DllImport("ControlModule.dll", EntryPoint = "LRead")]
        public static extern void LRead(IntelListenerSafeHandle _listnerHandle, uint _pid, out double _performanceDiff);

        [DllImport("ControlModule.dll", EntryPoint = "LQueryNotif")]
        public static extern void LQueryNotif(IntelListenerSafeHandle _listnerHandle, uint _pid, out eIntcEventNotificationType _notificationType);

        /// <summary>
        /// Native code fills the out struct, so its managed layout must match the native layout
        /// field for field.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "LGetBufferMetadata")]
        public static extern void LGetBufferMetadata(IntelListenerSafeHandle _listnerHandle, uint _pid, out BufferMetadata _bufferMetadata);

        /// <summary>
        /// As with BufferMetadata, the DetectionData layout must match what native code writes.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "LGetDetectionData")]
        public static extern void LGetDetectionData(IntelListenerSafeHandle _listnerHandle, uint _pid, out DetectionData _detectionData);

        [DllImport("ControlModule.dll", EntryPoint = "LOpenStream")]
        public static extern void LOpenStream(IntelListenerSafeHandle _listnerHandle, uint _pid);

        /// <summary>
        /// Returns a raw event handle; IntelListenerControl wraps it in a SafeWaitHandle that does
        /// not own it, so that wrapper never closes it.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "LWaitHandle")]
        public static extern IntPtr LWaitHandle(IntelListenerSafeHandle _listnerHandle, uint _pid);


        /// <summary>
        /// The speech mode comes back as the enum's underlying integer, so a native value with no
        /// named member still arrives unchanged.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "LQuerySpeechMode")]
        public static extern void LQuerySpeechMode(IntelListenerSafeHandle _listnerHandle, uint _pid, out eIntcSpeechMode _speechMode);

        [DllImport("ControlModule.dll", EntryPoint = "LReset")]
        public static extern void LReset(IntelListenerSafeHandle _listnerHandle, uint _pid);



        #endregion
    }
}
