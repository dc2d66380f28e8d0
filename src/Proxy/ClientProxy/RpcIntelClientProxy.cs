/*
 * Bridges the native RpcServer.dll to a managed IIntelClientProxy. Init wraps each private CP
 * method in a delegate, keeps it in a field and registers it with the native server. Dispose
 * registers null for every callback. When the native side invokes a callback, it converts raw
 * pointers and wide strings to managed values and forwards the call to the wrapped proxy. For the
 * query callbacks that take pointers, outputs are written back through the caller's pointers only
 * when the proxy returns 0. Init must run before native code can reach the proxy, and Dispose
 * detaches it again.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;
using MiteRia.DataTypes.RpcTypes;

namespace MiteRia.Proxy.ClientProxy
{
    public class RpcIntelClientProxy : IDisposable
    {
        /// <summary>
        /// Every callback forwards to this proxy, and its uint result is returned unchanged to the
        /// native caller.
        /// </summary>
        private IIntelClientProxy m_intelClientProxy;
        /// <summary>
        /// These fields keep each delegate reachable, so the garbage collector cannot reclaim it
        /// while native code still holds the function pointer made from it.
        /// </summary>
        private CpQueryDelegate m_cpQueryDelegate;
        private CpMicArrayQueryDelegate m_cpMicArrayQueryDelegate;
        private CpCreateStreamV1Delegate m_cpCreateStreamV1Delegate;
        private CpCreateStreamV2Delegate m_cpCreateStreamV2Delegate;
        private CpCreateStreamV3Delegate m_cpCreateStreamV3Delegate;
        private CpDestroyStreamDelegate m_cpDestroyStreamDelegate;
        private CpStartDelegate m_cpStartDelegate;
        private CpStopDelegate m_cpStopDelegate;
        private CpGetBufferDelegate m_cpGetBufferDelegate;
        private CpEventQueryDelegate m_cpEventQueryDelegate;
        private CpFarfieldSupportQueryDelegate m_cpFarfieldSupportQueryDelegate;
        private CpAudioFormatQueryDelegate m_cpAudioFormatQueryDelegate;
        private CpApiVersionQueryDelegate m_cpApiVersionQueryDelegate;

        /// <summary>
        /// Each import registers one callback with the native server; passing a delegate hands over
        /// a function pointer, and passing null clears that slot.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpQueryDelegate(CpQueryDelegate _cpQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpMicArrayQueryDelegate(
            CpMicArrayQueryDelegate _cpMicArrayQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpCreateStreamV1Delegate(
            CpCreateStreamV1Delegate _cpCreateStreamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpCreateStreamV2Delegate(
            CpCreateStreamV2Delegate _cpCreateStreamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpCreateStreamV3Delegate(
            CpCreateStreamV3Delegate _cpCreateStreamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpDestroyStreamDelegate(
            CpDestroyStreamDelegate _cpDestroyStreamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpStartDelegate(CpStartDelegate _cpStartDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpStopDelegate(CpStopDelegate _cpStopDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpGetBufferDelegate(CpGetBufferDelegate _cpGetBufferDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpEventQueryDelegate(CpEventQueryDelegate _cpEventQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpFarfieldSupportQueryDelegate(
            CpFarfieldSupportQueryDelegate _cpFarfieldSupportQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpAudioFormatQueryDelegate(
            CpAudioFormatQueryDelegate _cpAudioFormatQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetIntelClientProxyCpApiVersionQueryDelegate(
            CpApiVersionQueryDelegate _cpApiVersionQueryDelegate);

        public RpcIntelClientProxy(IIntelClientProxy _intelClientProxy)
        {
            m_intelClientProxy = _intelClientProxy;
        }

        public void Init()
        {
            // The delegates are first stored in fields and only then passed, so the instance given
            // to native code is the one this object keeps alive.
            m_cpQueryDelegate = CPQuery;
            m_cpMicArrayQueryDelegate = CPMicArrayQuery;
            m_cpCreateStreamV1Delegate = CPCreateStreamV1;
            m_cpCreateStreamV2Delegate = CPCreateStreamV2;
            m_cpCreateStreamV3Delegate = CPCreateStreamV3;
            m_cpDestroyStreamDelegate = CPDestroyStream;
            m_cpStartDelegate = CPStart;
            m_cpStopDelegate = CPStop;
            m_cpGetBufferDelegate = CPGetBuffer;
            m_cpEventQueryDelegate = CPEventQuery;
            m_cpFarfieldSupportQueryDelegate = CPFarfieldSupportQuery;
            m_cpAudioFormatQueryDelegate = CPAudioFormatQuery;
            m_cpApiVersionQueryDelegate = CPApiVersionQuery;

            SetIntelClientProxyCpQueryDelegate(m_cpQueryDelegate);
            SetIntelClientProxyCpMicArrayQueryDelegate(m_cpMicArrayQueryDelegate);
            SetIntelClientProxyCpCreateStreamV1Delegate(m_cpCreateStreamV1Delegate);
            SetIntelClientProxyCpCreateStreamV2Delegate(m_cpCreateStreamV2Delegate);
            SetIntelClientProxyCpCreateStreamV3Delegate(m_cpCreateStreamV3Delegate);
            SetIntelClientProxyCpDestroyStreamDelegate(m_cpDestroyStreamDelegate);
            SetIntelClientProxyCpStartDelegate(m_cpStartDelegate);
            SetIntelClientProxyCpStopDelegate(m_cpStopDelegate);
            SetIntelClientProxyCpGetBufferDelegate(m_cpGetBufferDelegate);
            SetIntelClientProxyCpEventQueryDelegate(m_cpEventQueryDelegate);
            SetIntelClientProxyCpFarfieldSupportQueryDelegate(m_cpFarfieldSupportQueryDelegate);
            SetIntelClientProxyCpAudioFormatQueryDelegate(m_cpAudioFormatQueryDelegate);
            SetIntelClientProxyCpApiVersionQueryDelegate(m_cpApiVersionQueryDelegate);
        }

        public void Dispose()
        {
            // Dispose clears all thirteen native registrations; the delegate fields keep their
            // values, so Init can register them again.
            SetIntelClientProxyCpQueryDelegate(null);
            SetIntelClientProxyCpMicArrayQueryDelegate(null);
            SetIntelClientProxyCpCreateStreamV1Delegate(null);
            SetIntelClientProxyCpCreateStreamV2Delegate(null);
            SetIntelClientProxyCpCreateStreamV3Delegate(null);
            SetIntelClientProxyCpDestroyStreamDelegate(null);
            SetIntelClientProxyCpStartDelegate(null);
            SetIntelClientProxyCpStopDelegate(null);
            SetIntelClientProxyCpGetBufferDelegate(null);
            SetIntelClientProxyCpEventQueryDelegate(null);
            SetIntelClientProxyCpFarfieldSupportQueryDelegate(null);
            SetIntelClientProxyCpAudioFormatQueryDelegate(null);
            SetIntelClientProxyCpApiVersionQueryDelegate(null);
        }

        /// <summary>
        /// The native caller supplies memory for each output and a reference to the vendor name
        /// length; outputs are filled only on a zero result.
        /// </summary>
        private uint CPQuery(
            Guid _applicationGuid,
            UInt32 _callerPid,
            ref UInt32 _preprocessingVendorNameSize,
            IntPtr _preprocessingVendorName,
            IntPtr _dspPreprocessingAvailable,
            IntPtr _dinglessModeAvailable,
            IntPtr _csWupDetectionAvailable,
            IntPtr _micArrayChannels,
            IntPtr _loopbackChannels,
            IntPtr _defaultPreprocessingValue,
            IntPtr _ksMicCoordArrayLen)
        {
            uint result = 0;

            string engineVendorName;
            bool dspPreprocessingAvailable;
            bool dinglessModeAvailable;
            bool csWupDetectionAvailable;
            uint micArrayChannels;
            uint loopbackChannels;
            uint defaultPreprocessingValue;
            uint ksMicCoordArrayLen;

            // The proxy returns every value through out parameters, and the branches below copy
            // them into native memory.
            result = m_intelClientProxy.CPQuery(
                _applicationGuid,
                _callerPid,
                out engineVendorName,
                out dspPreprocessingAvailable,
                out dinglessModeAvailable,
                out csWupDetectionAvailable,
                out micArrayChannels,
                out loopbackChannels,
                out defaultPreprocessingValue,
                out ksMicCoordArrayLen);

            if (result == 0)
            {
                // Each value is marshaled into the memory its pointer names, so every pointer must
                // be valid whenever the proxy succeeds.
                Marshal.StructureToPtr(dspPreprocessingAvailable, _dspPreprocessingAvailable, true);
                Marshal.StructureToPtr(dinglessModeAvailable, _dinglessModeAvailable, true);
                Marshal.StructureToPtr(csWupDetectionAvailable, _csWupDetectionAvailable, true);
                Marshal.StructureToPtr(micArrayChannels, _micArrayChannels, true);
                Marshal.StructureToPtr(loopbackChannels, _loopbackChannels, true);
                Marshal.StructureToPtr(defaultPreprocessingValue, _defaultPreprocessingValue, true);
                Marshal.StructureToPtr(ksMicCoordArrayLen, _ksMicCoordArrayLen, true);

                // The size is the character count without the terminator and is updated only on
                // success; for a name "Abc" it becomes 3.
                _preprocessingVendorNameSize = (uint)engineVendorName.Length;
            }

            // The name copy is not tied to the result: with a null pointer nothing is copied; with
            // a non-null pointer, the name plus terminator is written.
            if (_preprocessingVendorName != IntPtr.Zero)
            {
                char[] engineVendorNameArray = engineVendorName.ToCharArray();

                // last element of array marks end of the string
                Array.Resize(ref engineVendorNameArray, engineVendorNameArray.Length + 1);

                // For "Abc", the resized array holds 'A','b','c' and a zero char, so four UTF-16
                // chars are copied; the native buffer must therefore hold size + 1 chars.
                Marshal.Copy(engineVendorNameArray, 0, _preprocessingVendorName, engineVendorNameArray.Length);
            }

            return result;
        }

        private uint CPMicArrayQuery(UInt32 _callerPid, IntPtr _pMicArrayGeometry)
        {
            // A fresh wrapper is filled by the proxy through ref and, on success, copied into the
            // caller's geometry memory without freeing whatever was there before.
            var micArrayGeometry = new KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER();

            uint result = m_intelClientProxy.CPMicArrayQuery(_callerPid, ref micArrayGeometry);

            if (result == 0)
            {
                Marshal.StructureToPtr(micArrayGeometry, _pMicArrayGeometry, false);
            }

            return result;
        }

        private uint CPCreateStreamV1(
            UInt32 _callerPid,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _sharedMemoryName,
            UInt32 _wupMode,
            UInt32 _streamType,
            IntPtr _wupEvent)
        {
            // The native wide string becomes a managed string before forwarding; a null pointer
            // yields a null name.
            string sharedMemory = Marshal.PtrToStringUni(_sharedMemoryName);

            // Version 1 takes a single shared memory name plus a stream type.
            return m_intelClientProxy.CPCreateStream(_callerPid, sharedMemory, _wupMode, _streamType, _wupEvent);
        }

        /// <summary>
        /// Version 2 replaces the single name and stream type with two names, one for processed
        /// audio and one for raw audio, both converted the same way.
        /// </summary>
        private uint CPCreateStreamV2(
            UInt32 _callerPid,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _ppSharedMemory,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _rawSharedMemory,
            UInt32 _wupMode,
            IntPtr _wupEvent)
        {
            string ppSharedMemory = Marshal.PtrToStringUni(_ppSharedMemory);
            string rawSharedMemory = Marshal.PtrToStringUni(_rawSharedMemory);

            return m_intelClientProxy.CPCreateStream(
                _callerPid, ppSharedMemory, rawSharedMemory, _wupMode, _wupEvent);
        }

        /// <summary>
        /// Version 3 adds the application GUID and passes a WOV mode where version 2 had a wakeup
        /// mode.
        /// </summary>
        private uint CPCreateStreamV3(
            Guid _applicationGuid,
            UInt32 _callerPid,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _ppSharedMemory,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _rawSharedMemory,
            UInt32 _wovMode,
            IntPtr _wupEvent)
        {
            string ppSharedMemory = Marshal.PtrToStringUni(_ppSharedMemory);
            string rawSharedMemory = Marshal.PtrToStringUni(_rawSharedMemory);

            return m_intelClientProxy.CPCreateStream(
                _applicationGuid, _callerPid, ppSharedMemory, rawSharedMemory, _wovMode, _wupEvent);
        }

        /// <summary>
        /// Destroy, start and stop carry only the caller's process ID and pass the proxy's result
        /// straight back.
        /// </summary>
        private uint CPDestroyStream(UInt32 _callerPid)
        {
            return m_intelClientProxy.CPDestroyStream(_callerPid);
        }

        private uint CPStart(UInt32 _callerPid)
        {
            return m_intelClientProxy.CPStart(_callerPid);
        }

        /// <summary>
        /// The arm flag is passed through unchanged to the proxy's stop.
        /// </summary>
        private uint CPStop(uint _callerPid, bool _arm)
        {
            return m_intelClientProxy.CPStop(_callerPid, _arm);
        }

        /// <summary>
        /// The buffer pointer is forwarded raw; the size passes by reference, so the proxy's
        /// updated value reaches the native caller.
        /// </summary>
        private uint CPGetBuffer(uint _callerPid, bool _usePpStream, IntPtr _buffer, ref uint _bufferSize)
        {
            return m_intelClientProxy.CPGetBuffer(_callerPid, _usePpStream, _buffer, ref _bufferSize);
        }

        /// <summary>
        /// Unlike the other queries, this one uses out parameters in the delegate itself, so
        /// interop marshals the values back instead of StructureToPtr.
        /// </summary>
        private uint CPEventQuery(
            uint _callerPid,
            out uint _onsetBegin,
            out uint _onsetEnd,
            out bool _onsetDiscontinuous,
            out uint _keyPhraseBegin,
            out uint _keyPhraseEnd,
            out uint _discontinuity,
            out ushort _keyPhraseId,
            out short _svScore,
            out short _kpdScore)
        {
            return m_intelClientProxy.CPEventQuery(
                _callerPid,
                out _onsetBegin,
                out _onsetEnd,
                out _onsetDiscontinuous,
                out _keyPhraseBegin,
                out _keyPhraseEnd,
                out _discontinuity,
                out _keyPhraseId,
                out _svScore,
                out _kpdScore);
        }

        /// <summary>
        /// The support flag is written to the caller's memory only on success; on failure that
        /// memory is left as it was.
        /// </summary>
        private uint CPFarfieldSupportQuery(IntPtr _isFarfieldSupported)
        {
            bool isFfSpported;
            uint result = m_intelClientProxy.CPFarfieldSupportQuery(out isFfSpported);

            if (result == 0)
            {
                Marshal.StructureToPtr(isFfSpported, _isFarfieldSupported, true);
            }

            return result;
        }

        /// <summary>
        /// All five format values, including the reserved one, are written back only when the proxy
        /// returns 0.
        /// </summary>
        private uint CPAudioFormatQuery(
            IntPtr _micChannelsCount,
            IntPtr _refChannelsCount,
            IntPtr _bitDepth,
            IntPtr _containerSize,
            IntPtr _rsvd)
        {
            uint micChannelsCount;
            uint refChannelsCount;
            uint bitDepth;
            uint containerSize;
            uint rsvd;

            uint result = m_intelClientProxy.CPAudioFormatQuery(
                out micChannelsCount,
                out refChannelsCount,
                out bitDepth,
                out containerSize,
                out rsvd);

            if (result == 0)
            {
                Marshal.StructureToPtr(micChannelsCount, _micChannelsCount, true);
                Marshal.StructureToPtr(refChannelsCount, _refChannelsCount, true);
                Marshal.StructureToPtr(bitDepth, _bitDepth, true);
                Marshal.StructureToPtr(containerSize, _containerSize, true);
                Marshal.StructureToPtr(rsvd, _rsvd, true);
            }

            return result;
        }

        /// <summary>
        /// Major and minor version numbers return through the delegate's out parameters, the same
        /// way as in the event query.
        /// </summary>
        private uint CPApiVersionQuery(out uint _major, out uint _minor)
        {
            return m_intelClientProxy.CPApiVersionQuery(out _major, out _minor);
        }
    }
}
