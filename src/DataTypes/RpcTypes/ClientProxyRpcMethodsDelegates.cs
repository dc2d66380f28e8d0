/*
 * Declares, as stdcall function pointers, the handlers of the client stream API: capability and
 * microphone geometry queries, three versions of stream creation, stream destruction, start, stop,
 * buffer reads, event queries and format and version queries. Each returns a UInt32 status. Values
 * for the caller come back either through ref and out parameters, which the marshaler passes as
 * native pointers, or through raw IntPtr pointers that the handler writes itself with Marshal. A
 * delegate handed to native code must stay referenced from managed code for as long as native code
 * may call it, because the function pointer does not keep the delegate alive.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.DataTypes.RpcTypes
{
    // Callbacks of the client (voice assistant) API that RpcServer.dll calls for a client's request.

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpQueryDelegate(Guid _applicationGuid, UInt32 _callerPid, ref UInt32 _preprocessingVendorNameSize, IntPtr _preprocessingVendorName,
        IntPtr _dspPreprocessingAvailable, IntPtr _dinglessModeAvailable, IntPtr _csWupDetectionAvailable, IntPtr _micArrayChannels,
        IntPtr _loopbackChannels, IntPtr _defaultPreprocessingValue, IntPtr _ksMicCoordArrayLen);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpMicArrayQueryDelegate(UInt32 _callerPid, IntPtr _pMicArrayGeometry);

    /// <summary>
    /// V1 takes a single shared memory name and a stream type. V2 and V3 instead take separate
    /// pointers for the pre-processed and raw shared memory, and V3 also takes the application
    /// GUID.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpCreateStreamV1Delegate(UInt32 _callerPid, IntPtr _sharedMemoryName, UInt32 _wupMode, UInt32 _streamType, IntPtr _wupEvent);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpCreateStreamV2Delegate(UInt32 _callerPid, IntPtr _ppSharedMemory, IntPtr _rawSharedMemory, UInt32 _wupMode, IntPtr _wupEvent);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpCreateStreamV3Delegate(Guid _applicationGuid, UInt32 _callerPid, IntPtr _ppSharedMemory, IntPtr _rawSharedMemory, UInt32 _wovMode, IntPtr _wupEvent);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpDestroyStreamDelegate(UInt32 _callerPid);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpStartDelegate(UInt32 _callerPid);

    /// <summary>
    /// By default _arm, like every bool parameter here, marshals as a 4-byte Win32 BOOL rather than
    /// a single byte.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpStopDelegate(UInt32 _callerPid, bool _arm);

    /// <summary>
    /// _bufferSize is passed by pointer, so the handler can read it and write a new value back for
    /// the raw _buffer pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpGetBufferDelegate(UInt32 _callerPid, bool _usePpStream, IntPtr _buffer, ref UInt32 _bufferSize);

    /// <summary>
    /// All nine results are out parameters, so a C# handler must assign each of them before it
    /// returns. The native caller reads them through the pointers it passed.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpEventQueryDelegate(UInt32 _callerPid, out UInt32 _onsetBegin, out UInt32 _onsetEnd, out bool _onsetDiscontinuous,
        out UInt32 _keyPhraseBegin, out UInt32 _keyPhraseEnd, out UInt32 _discontinuity, out UInt16 _keyPhraseId, out Int16 _svScore, out Int16 _kpdScore);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpFarfieldSupportQueryDelegate(IntPtr _isFarfieldSupported);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpAudioFormatQueryDelegate(IntPtr _micChannelsCount, IntPtr _refChannelsCount, IntPtr _bitDepth, IntPtr _containerSize, IntPtr _rsvd);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 CpApiVersionQueryDelegate(out UInt32 _major, out UInt32 _minor);
}
