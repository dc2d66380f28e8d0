/*
 * Declares the Windows COM and RPC flag enums, a COM class-factory import, and the COM-visible
 * setup struct and proxy interfaces through which wake-on-voice, audio-awareness and
 * post-processing settings are queried and set. The enum values copy the native constants bit for
 * bit, because they are passed unchanged across the interop boundary. The struct and interfaces
 * rely on their declared field and member order, since the native side reads them by layout and
 * vtable position rather than by name.
 */
using IntelModelsControllerLib;
using System;
using System.Configuration.Install;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Xml.Serialization;


namespace MiteRia
{
    /// <summary>
    /// SINGLEUSE is zero, so it is selected by leaving out the other bits and cannot be tested with
    /// HasFlag; the other members are single bits that combine by OR.
    /// </summary>
    [Flags]
    internal enum REGCLS : uint
    {
        SINGLEUSE = 0,
        MULTIPLEUSE = 1,
        MULTI_SEPARATE = 2,
        SUSPENDED = 4,
        SURROGATE = 8
    }

    /// <summary>
    /// Each member is a distinct bit, so a server context such as LOCAL_SERVER |
    /// ACTIVATE_64_BIT_SERVER gives 0x80004.
    /// </summary>
    [Flags]
    internal enum CLSCTX : uint
    {
        INPROC_SERVER = 0x1,
        INPROC_HANDLER = 0x2,
        LOCAL_SERVER = 0x4,
        INPROC_SERVER16 = 0x8,
        REMOTE_SERVER = 0x10,
        INPROC_HANDLER16 = 0x20,
        RESERVED1 = 0x40,
        RESERVED2 = 0x80,
        RESERVED3 = 0x100,
        RESERVED4 = 0x200,
        NO_CODE_DOWNLOAD = 0x400,
        RESERVED5 = 0x800,
        NO_CUSTOM_MARSHAL = 0x1000,
        ENABLE_CODE_DOWNLOAD = 0x2000,
        NO_FAILURE_LOG = 0x4000,
        DISABLE_AAA = 0x8000,
        ENABLE_AAA = 0x10000,
        FROM_DEFAULT_CONTEXT = 0x20000,
        ACTIVATE_32_BIT_SERVER = 0x40000,
        ACTIVATE_64_BIT_SERVER = 0x80000
    }

    /// <summary>
    /// These levels are exclusive values, not flags; higher numbers ask for stronger protection of
    /// each call, up to full packet encryption at PKT_PRIVACY.
    /// </summary>
    internal enum RPC_C_AUTHN_LEVEL
    {
        DEFAULT = 0,
        NONE = 1,
        CONNECT = 2,
        CALL = 3,
        PKT = 4,
        PKT_INTEGRITY = 5,
        PKT_PRIVACY = 6
    }

    /// <summary>
    /// Also exclusive values, ordered from no identity given to the server up to allowing the
    /// server to pass the client identity on.
    /// </summary>
    internal enum RPC_C_IMP_LEVEL
    {
        DEFAULT = 0,
        ANONYMOUS = 1,
        IDENTIFY = 2,
        IMPERSONATE = 3,
        DELEGATE = 4
    }

    /// <summary>
    /// Each value is its own bit, but the enum lacks [Flags], so combinations have to be built by
    /// OR and kept as the enum or cast to int.
    /// </summary>
    internal enum EOLE_AUTHENTICATION_CAPABILITIES
    {
        NONE = 0,
        MUTUAL_AUTH = 0x1,
        SECURE_REFS = 0x2,
        ACCESS_CONTROL = 0x4,
        APPID = 0x8,
        DYNAMIC = 0x10,
        STATIC_CLOAKING = 0x20,
        DYNAMIC_CLOAKING = 0x40,
        ANY_AUTHORITY = 0x80,
        MAKE_FULLSIC = 0x100,
        REQUIRE_FULLSIC = 0x200,
        AUTO_IMPERSONATE = 0x400,
        DEFAULT = 0x800,
        DISABLE_AAA = 0x1000,
        NO_CUSTOM_MARSHAL = 0x2000
    }

    /// <summary>
    /// Member order sets the vtable slots after IUnknown, so reordering the methods would call the
    /// wrong native function; with PreserveSig, failures come back as HRESULT ints that callers
    /// must check instead of as exceptions.
    /// </summary>
    [ComVisible(false)]
    [Guid("00000001-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    interface ICalrinoClassFactory
    {
        // Like IClassFactory but with preserved signatures
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateInstance(IntPtr _pUnkOuter, ref Guid _riid, out IntPtr _ppvObject);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int LockServer(bool _fLock);
    }

    /// <summary>
    /// Pack = 1 with sequential layout fixes the native field order and offsets, so fields must not
    /// be reordered, added or removed without the native side matching.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    [Guid("2D614423-71B9-4B46-94FF-D4B72FF1A61D")]
    [ComVisible(true)]
    public struct IntelWovSetupConfiguration
    {
        public bool wovMasterEnable;
        public UInt32 userKPDSensitivity;
        public UInt32 userSVSensitivity;
        /// <summary>
        /// Strings cross the boundary as BSTRs, which the marshaller allocates and frees around
        /// each call.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string userModelsPath;
        public UInt32 intelKPDSensitivity;
        [MarshalAs(UnmanagedType.BStr)]
        public string intelDataReservedObjPath;
        [MarshalAs(UnmanagedType.BStr)]
        public string intelDataBlobObjPath;
        public UInt32 microphonePolicy;
        public bool useInitialStartupCmd;
        public UInt32 maxDataBlobSize;
    }

    /// <summary>
    /// Every method returns a uint status code; query methods fill their ref arguments in place.
    /// </summary>
    [Guid("42E54C27-4A12-49DF-827B-5ADF91DEC04F")]
    [ComVisible(true)]
    public interface IIntelWoVSetupProxy
    {
        uint WSIsWovSupported(ref bool _isWovSupported);
        uint WSQuery(ref IntelWovSetupConfiguration _wovAppConfiguration);
        uint WSSet(IntelWovSetupConfiguration _wovAppConfiguration);
        uint WSSetWovMasterEnable(bool _wovMasterEnable);
        uint WSSetUserModelsAndSv(UInt32 _userSVSensitivity, string _userBlobPath);
    }

    [Guid("65CEE11E-3708-4761-B4D6-D73D69231582")]
    [ComVisible(true)]
    public interface IIntelAwareProxy
    {
        uint WSIsAwareSupported(ref bool _isAwareSupported);

        /// <summary>
        /// Parameters follow the same order as WSAwareSet, except the debug event name, which is
        /// only returned here.
        /// </summary>
        uint WSAwareQuery(
            ref bool _awareMasterEnable, ref Int32 _frameSize, ref Int16 _filterBankOrder, ref Int16 _mfccOrder, ref Int16 _gmmOrder, ref Int32 _rastaCoeffB0,
            ref Int32 _rastaCoeffB1, ref Int32 _rastaCoeffA, ref Int32 _numFramesPerBlock, ref Int32 _numBlocksPerAnalysis, ref Int32 _minNumFrames,
            ref Int32 _threasholdSpeech, ref Int32 _threasholdNonspeech, ref Int32 _dBOffset, ref Int32 _alpha, ref Int32 _dutyPow, ref Int32 _mode,
            ref Int32 _LTRhint, ref bool _useDebugEvent, out string _debugEventName);

        uint WSAwareSet(
            bool _awareMasterEnable, Int32 _frameSize, Int16 _filterBankOrder, Int16 _mfccOrder, Int16 _gmmOrder, Int32 _rastaCoeffB0,
            Int32 _rastaCoeffB1, Int32 _rastaCoeffA, Int32 _numFramesPerBlock, Int32 _numBlocksPerAnalysis, Int32 _minNumFrames,
            Int32 _threasholdSpeech, Int32 _threasholdNonspeech, Int32 _dBOffset, Int32 _alpha, Int32 _dutyPow, Int32 _mode,
            Int32 _LTRhint, bool _useDebugEvent);
    }

    [Guid("E8DF32DC-5CBF-4367-93A6-1B6B85F78796")]
    [ComVisible(true)]
    public interface IIntelPpConfigProxy
    {
        /// <summary>
        /// Unlike the other proxy methods, this one reports success as a bool rather than a status
        /// code.
        /// </summary>
        bool PPSetConfigRegPath(string _ppConfigRegPath);
    }

    /// <summary>
    /// Minimum and maximum working-set limits each have an enable bit and a disable bit, so each
    /// limit is chosen by setting one bit of its pair.
    /// </summary>
    [Flags]
    enum QUOTA_LIMITS_HARDWS : uint
    {
        QUOTA_LIMITS_HARDWS_MIN_DISABLE = 0x00000002,
        QUOTA_LIMITS_HARDWS_MIN_ENABLE = 0x00000001,
        QUOTA_LIMITS_HARDWS_MAX_DISABLE = 0x00000008,
        QUOTA_LIMITS_HARDWS_MAX_ENABLE = 0x00000004
    }

    /// <summary>
    /// Two 32-bit fields in default sequential layout, matching the native structure field for
    /// field.
    /// </summary>
    struct BATTERY_REPORTING_SCALE
    {
        public UInt32 Granularity;
        public UInt32 Capacity;
    }
}
