using System;
using System.Runtime.InteropServices;
using FenmeDor.DataTypes;

namespace MiteRia.DataTypes.RpcTypes
{
    /// <summary>
    /// StdCall and Unicode must match the native export. SizeParamIndex 4 makes the marshaller take
    /// the array length from _paramSize.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate uint AcaSetIpPramDelegate(Guid _appId, Guid _moduleId, uint _paramId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] _paramValue, uint _paramSize);

    /// <summary>
    /// The sound list buffer starts with an AcaHeader holding its capacity.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate uint AcaDetectorGetCapsDelegate(IntPtr _acaIpSoundsList);

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate uint AcaRegisterNotificationHandleDelegate(uint _callerPid, Guid _appId, IntPtr _eventHandle);

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate uint AcaUnregisterNotificationHandleDelegate(Guid _appId);

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate uint AcaStartSoundDetectDelegate(Guid _appId, Guid _moduleId, Guid _soundId, AcaPolicy _policy, ref uint _requestId);

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate void AcaStopSoundDetectDelegate(Guid _appId, uint _requestId);

    /// <summary>
    /// The value comes back as native memory the RPC server frees (CoTaskMem); Mono cannot marshal
    /// a by-reference array back to native code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate uint AcaGetIpParamDelegate(Guid _appId, Guid _moduleId, uint _paramId, ref IntPtr _paramValue, ref uint _paramSize);

    /// <summary>
    /// The detection buffer starts with an AcaHeader holding its capacity.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate uint AcaContextQueryDelegate(Guid _appId, IntPtr _acaDetection);

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate void GetAcaApiVersionDelegate(out uint _major, out uint _minor);
}
