/*
 * Static P/Invoke declarations into ControlModule.dll for the native WoV controller.
 * CreateInstance returns the native instance already wrapped in an IntelWovSafeHandle. Every other
 * import except Dispose takes that handle as its first argument, so the marshaller keeps the
 * handle alive for the length of each call. Strings go out as UTF-16 pointers and come back
 * through BSTR refs.
 */
using System.Runtime.InteropServices;
using MiteRia.DataTypes;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.ControlModuleWrapper.WovControl;

namespace MiteRia.ControlModuleWrapper
{
    public class WovControlMethods
    {
        /// <summary>
        /// The marshaller builds an IntelWovSafeHandle through its parameterless constructor and
        /// stores the returned pointer in it, so callers never hold the raw pointer.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreateWoVControlInstance")]
        public static extern IntelWovSafeHandle CreateInstance();

        /// <summary>
        /// Takes the raw pointer rather than the safe handle because it is the method
        /// IntelWovSafeHandle passes to its base constructor.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeWoVControl")]
        public static extern void Dispose(System.IntPtr _wovHandle);

        /// <summary>
        /// bool results and arguments here use default marshalling, a 4-byte Win32 BOOL, so any
        /// nonzero native value reads as true.
        /// </summary>
        [DllImport("ControlModule.dll")]
        public static extern bool IsWOVEnabled(IntelWovSafeHandle _wovHandle);

        [DllImport("ControlModule.dll")]
        public static extern bool IsWOVSupported(IntelWovSafeHandle _wovHandle);

        [DllImport("ControlModule.dll")]
        public static extern void SetWOVMasterEnable(IntelWovSafeHandle _wovHandle, bool _wovMasterEnable, bool _isPersistent);

        /// <summary>
        /// Each path string is copied into a null-terminated UTF-16 buffer for the duration of the
        /// call; a null string arrives as a null pointer.
        /// </summary>
        [DllImport("ControlModule.dll")]
        public static extern void SetConfiguration(IntelWovSafeHandle _wovHandle, uint _kpdSensitivity, [MarshalAs(UnmanagedType.LPWStr)] string _dataReservedObjPath, [MarshalAs(UnmanagedType.LPWStr)] string _dataBlobObjPath);

        /// <summary>
        /// Both ref arguments are sent in with the caller's values and overwritten with whatever
        /// the native side writes back.
        /// </summary>
        [DllImport("ControlModule.dll")]
        public static extern void GetConfiguration(IntelWovSafeHandle _wovControllerPtr, ref bool _wovMasterEnable, ref uint _maxDataSize);

        [DllImport("ControlModule.dll")]
        public static extern bool IsLegacyOrDefault(IntelWovSafeHandle _wovControllerPtr);

        [DllImport("ControlModule.dll")]
        public static extern void SwitchLegacyOrDefault(IntelWovSafeHandle _wovControllerPtr, bool _legacy);

        [DllImport("ControlModule.dll")]
        public static extern bool InitializeKsControl(IntelWovSafeHandle _wovControllerPtr);

        [DllImport("ControlModule.dll")]
        public static extern void UnloadKsControl(IntelWovSafeHandle _wovControllerPtr);

        /// <summary>
        /// Returns a bare IntPtr rather than a SafeHandle, so nothing in this declaration owns or
        /// closes the returned handle.
        /// </summary>
        [DllImport("ControlModule.dll")]
        public static extern System.IntPtr WovConfigWaitHandle(IntelWovSafeHandle _wovControllerPtr);

        [DllImport("ControlModule.dll")]
        public static extern System.IntPtr PpModuleWaitHandle(IntelWovSafeHandle _wovControllerPtr);

        [DllImport("ControlModule.dll")]
        public static extern void LoadPpApiDll(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.LPWStr)] string _ppDllName);

        [DllImport("ControlModule.dll")]
        public static extern void SetPpConfigurationBlobPath(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.LPWStr)] string _ppConfigPath, [MarshalAs(UnmanagedType.LPWStr)] string _ppDllOutputFile);

        [DllImport("ControlModule.dll")]
        public static extern void CreateKsStream(IntelWovSafeHandle _wovControllerPtr, uint _pid);

        [DllImport("ControlModule.dll")]
        public static extern void StartStream(IntelWovSafeHandle _wovControllerPtr);

        [DllImport("ControlModule.dll")]
        public static extern void RunStream(IntelWovSafeHandle _wovControllerPtr);

        [DllImport("ControlModule.dll")]
        public static extern void StopKsStream(IntelWovSafeHandle _wovControllerPtr);

        /// <summary>
        /// BStr with ref sends the current string as a BSTR and reads back whatever BSTR the native
        /// code leaves there; the marshaller converts that BSTR to a string and frees it. The
        /// endpoint id lookups follow the same pattern.
        /// </summary>
        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetSpeechDeviceId(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.BStr)] ref string _speechPinId);

        [DllImport("ControlModule.dll")]
        public static extern void UnloadPpClient(IntelWovSafeHandle _wovControllerPtr);

        [DllImport("ControlModule.dll")]
        public static extern void UnregisterKsEventHandle(IntelWovSafeHandle _wovControllerPtr);

        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ActivateDevice(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.LPWStr)] string _deviceId);

        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool RemoveDevice(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.LPWStr)] string _deviceId, out int _devicesLeft);

        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddDevice(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.LPWStr)] string _deviceId);

        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsCaptureDevice(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.LPWStr)] string _deviceId);

        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsLpCapableDevice(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.LPWStr)] string _deviceId);

        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetFirstLpCapableArrayEndpointId(IntelWovSafeHandle _wovControllerPtr, bool _ppCapable, [MarshalAs(UnmanagedType.BStr)] ref string _endpointId);

        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetActiveEndpointId(IntelWovSafeHandle _wovControllerPtr, [MarshalAs(UnmanagedType.BStr)] ref string _endpointId);

        /// <summary>
        /// The geometry struct is passed by reference, so the native code fills the caller's
        /// instance in place, and its managed layout must match the native one.
        /// </summary>
        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetMicArray(IntelWovSafeHandle _wovControllerPtr, ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _geometry);

        /// <summary>
        /// Unlike the Cdecl-marked imports around it, this import uses the platform default calling
        /// convention. The enum argument passes as its underlying integer, and _usesPpDll comes
        /// back as a BOOL.
        /// </summary>
        [DllImport("ControlModule.dll")]
        public static extern void LoadKsPipeline(IntelWovSafeHandle _wovControllerPtr, uint _micChannelsCount, uint _referenceChannelsCount, ushort _bitDepth, ushort _containerSize, eIntcSpeechMode _mode, bool _preprocessed, uint _ksMicCoordArrayLen, out bool _usesPpDll);

        [DllImport("ControlModule.dll")]
        public static extern void InitializePpDll(IntelWovSafeHandle _wovControllerPtr, uint _micChannelsCount, uint _referenceChannelsCount);

        /// <summary>
        /// The native side writes every out argument, including the EndpointDeviceData struct;
        /// _queriedDevice is the one input string and is sent as UTF-16.
        /// </summary>
        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetKsStatus(IntelWovSafeHandle _wovControllerPtr, out bool _areWovNotificationsEnabled, out bool _isPreprocessingEnabled, out uint _micChannelsCount, out uint _referenceChannelsCount, out uint _ksMicCoordArrayLen, out ushort _bitDepth, out ushort _containerSize, out EndpointDeviceData _defaultDevice, [MarshalAs(UnmanagedType.LPWStr)] string _queriedDevice);

        /// <summary>
        /// The offset travels as a pointer-sized integer, so its width follows the process bitness.
        /// </summary>
        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetHpalConfiguration(IntelWovSafeHandle _wovControllerPtr, System.IntPtr _offsetIn10ms);

        /// <summary>
        /// Duplicates a client process's wake-up event into this process; returns the new handle.
        /// </summary>
        [DllImport("ControlModule.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr DuplicateWupHandle(IntelWovSafeHandle _wovControllerPtr, uint _callerPid, System.IntPtr _wupEvent);
    }
}
