/*
 * Lets the native RpcServer.dll call into a managed IntelClientProxy by registering one managed
 * callback per operation. Init creates the proxy, stores each callback in a field and then hands
 * each to the native library, and Dispose clears those registrations by passing null. Each
 * callback converts between native pointers and managed values: it reads strings from UTF-16
 * pointers, calls the proxy, and writes results into caller-supplied memory, mostly only when the
 * proxy returns 0. Init must run before native code invokes any callback, because every callback
 * uses m_intelClientProxy.
 */
using MiteRia.Controllers;
using MiteRia.DataTypes;
using MiteRia.DataTypes.RpcTypes;
using MiteRia.Proxy;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.RpcServer
{
    public class RpcIntelClientProxy : IDisposable
    {
        /// <summary>
        /// Each setter gives the native library one function pointer to call back into; Dispose
        /// passes null to the same setters to clear the registration.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpQueryDelegate(CpQueryDelegate _cpQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpMicArrayQueryDelegate(CpMicArrayQueryDelegate _cpMicArrayQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpCreateStreamV1Delegate(CpCreateStreamV1Delegate _cpCreateStreamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpCreateStreamV2Delegate(CpCreateStreamV2Delegate _cpCreateStreamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpCreateStreamV3Delegate(CpCreateStreamV3Delegate _cpCreateStreamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpDestroyStreamDelegate(CpDestroyStreamDelegate _cpDestroyStreamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpStartDelegate(CpStartDelegate _cpStartDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpStopDelegate(CpStopDelegate _cpStopDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpGetBufferDelegate(CpGetBufferDelegate _cpGetBufferDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpEventQueryDelegate(CpEventQueryDelegate _cpEventQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpFarfieldSupportQueryDelegate(CpFarfieldSupportQueryDelegate _cpFarfieldSupportQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpAudioFormatQueryDelegate(CpAudioFormatQueryDelegate _cpAudioFormatQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern int SetIntelClientProxyCpApiVersionQueryDelegate(CpApiVersionQueryDelegate _cpApiVersionQueryDelegate);

        /// <summary>
        /// Assigned only in Init; until then it is null and any callback that native code invokes
        /// would throw.
        /// </summary>
        private IntelClientProxy m_intelClientProxy;

        /// <summary>
        /// These fields keep every delegate handed to native code reachable, so the garbage
        /// collector cannot reclaim the instance behind a function pointer that native code still
        /// holds.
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

        public void Init()
        {
            m_intelClientProxy = new IntelClientProxy(false, null);

            // The delegate instances are created and stored before registration, so the exact
            // objects passed to native code are the ones these fields keep alive.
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

            // Registration comes last, after the proxy and all delegate fields exist, so no
            // callback can reach a null field.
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

        /// <summary>
        /// Clears only the native registrations; the proxy and the delegate fields are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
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
        /// _preprocessingVendorNameSize is in/out. On entry it is the capacity, in chars, of the
        /// buffer at _preprocessingVendorName. On success it is set to the name's length without a
        /// terminator.
        /// </summary>
        private uint CPQuery(Guid _applicationGuid, uint _callerPid,
            ref uint _preprocessingVendorNameSize,
            IntPtr _preprocessingVendorName,
            IntPtr _dspPreprocessingAvailable,
            IntPtr _dinglessModeAvailable,
            IntPtr _csWupDetectionAvailable,
            IntPtr _micArrayChannels,
            IntPtr _loopbackChannels,
            IntPtr _defaultPreprocessingValue,
            IntPtr _ksMicCoordArrayLen)
        {
            uint useCarIdForConfigFile = 0;
            // The caller's capacity is saved here because the ref parameter is overwritten on
            // success, and the copy below must still be bounded by the original capacity.
            uint vendorNameCapacity = _preprocessingVendorNameSize;

            string preprocessingVendorName;
            bool dspPreprocessingVendorName, dinglessModeAvailable, csWupDetectionAvailable;
            uint micArrayChannels;
            uint loopbackChannels;
            uint defaultPreprocessingValue;
            uint ksMicCoordArrayLen;

            useCarIdForConfigFile = m_intelClientProxy.CPQuery(_applicationGuid, _callerPid, out preprocessingVendorName,
                out dspPreprocessingVendorName,
                out dinglessModeAvailable, out csWupDetectionAvailable, out micArrayChannels, out loopbackChannels,
                out defaultPreprocessingValue, out ksMicCoordArrayLen);

            // Zero is treated as success. For any other value the flag and count pointers are not
            // written and the size parameter keeps its incoming value.
            if (useCarIdForConfigFile == 0)
            {
                // Each value is boxed and written to its pointer. None of these pointers is
                // checked for zero, so on success the caller must supply all seven.
                Marshal.StructureToPtr(dspPreprocessingVendorName, _dspPreprocessingAvailable, true);
                Marshal.StructureToPtr(dinglessModeAvailable, _dinglessModeAvailable, true);
                Marshal.StructureToPtr(csWupDetectionAvailable, _csWupDetectionAvailable, true);
                Marshal.StructureToPtr(micArrayChannels, _micArrayChannels, true);
                Marshal.StructureToPtr(loopbackChannels, _loopbackChannels, true);
                Marshal.StructureToPtr(defaultPreprocessingValue, _defaultPreprocessingValue, true);
                Marshal.StructureToPtr(ksMicCoordArrayLen, _ksMicCoordArrayLen, true);

                _preprocessingVendorNameSize = (uint) preprocessingVendorName.Length;
            }

            // This copy does not depend on the query result; it runs whenever a name buffer was
            // supplied.
            if (_preprocessingVendorName != IntPtr.Zero)
            {
                var tmpArray = preprocessingVendorName.ToCharArray();
                Array.Resize(ref tmpArray, tmpArray.Length + 1);
                int copyLength = (int)Math.Min((uint)tmpArray.Length, vendorNameCapacity);
                if (copyLength > 0)
                {
                    Marshal.Copy(tmpArray, 0, _preprocessingVendorName, copyLength);
                }
            }

            return useCarIdForConfigFile;
        }

        /// <summary>
        /// Asks the proxy for the full array geometry, then writes the per-microphone coordinates,
        /// the geometry struct and the microphone count into the caller's memory, all only on
        /// success.
        /// </summary>
        private uint CPMicArrayQuery(uint _callerPid, ref uint _numberOfMicrophones,
            IntPtr _pMicrophonesCoordinates,
            IntPtr _pMicArrayGeometry)
        {
            uint useCarIdForConfigFile = 0;

            INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY micArrayGeometry = new INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY();

            // The geometry struct is filled by the proxy through ref; the _numberOfMicrophones
            // value passed in is not read.
            useCarIdForConfigFile = m_intelClientProxy.CPMicArrayQuery(_callerPid, ref micArrayGeometry);

            if (useCarIdForConfigFile == 0)
            {
                if (_pMicrophonesCoordinates != IntPtr.Zero)
                {
                    // Elements are written one after another at a stride of the coordinate
                    // struct's marshaled size. For 4 microphones of size S the writes land at
                    // base, base+S, base+2S and base+3S, so the destination must hold
                    // usNumberOfMicrophones contiguous entries. Using Int64 arithmetic keeps the
                    // addresses valid on both 32- and 64-bit processes.
                    Int64 baseAddress = _pMicrophonesCoordinates.ToInt64();
                    for (int i = 0; i < micArrayGeometry.usNumberOfMicrophones; i++)
                    {
                        IntPtr pStructure = new IntPtr(baseAddress);
                        Marshal.StructureToPtr(micArrayGeometry.KsMicCoord[i], pStructure, true);
                        baseAddress += Marshal.SizeOf(typeof(INTEL_AUDIO_KSAUDIO_MICROPHONE_COORDINATES));
                    }
                }
                // The coordinates and the geometry are optional outputs: each is written only when
                // its pointer is non-zero.
                if (_pMicArrayGeometry != IntPtr.Zero)
                {
                    Marshal.StructureToPtr(micArrayGeometry, _pMicArrayGeometry, true);
                }
                // The count is reported back only on success, from the geometry struct rather than
                // from the incoming value.
                _numberOfMicrophones = micArrayGeometry.usNumberOfMicrophones;
            }

            return useCarIdForConfigFile;
        }

        /// <summary>
        /// The stream's shared memory name arrives as a pointer to a null-terminated UTF-16 string
        /// and is converted before forwarding. The stream type is passed through unchanged.
        /// </summary>
        private uint CPCreateStreamV1(uint _callerPid,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _sharedMemoryName, uint _wupMode,
            uint _streamType, IntPtr _wupEvent)
        {
            // PtrToStringUni returns null for IntPtr.Zero, so a missing name reaches the proxy as
            // null rather than failing here.
            string sharedMemoryName = Marshal.PtrToStringUni(_sharedMemoryName);
            return m_intelClientProxy.CPCreateStream(_callerPid, sharedMemoryName, _wupMode,
                _streamType, _wupEvent);
        }

        /// <summary>
        /// This variant takes two shared memory names, one for the pp stream and one for the raw
        /// stream, and has no stream type parameter. Both names are converted the same way as in
        /// V1.
        /// </summary>
        private uint CPCreateStreamV2(uint _callerPid,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _ppSharedMemory,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _rawSharedMemory, uint _wupMode,
            IntPtr _wupEvent)
        {
            string ppSharedMemory = Marshal.PtrToStringUni(_ppSharedMemory);
            string rawSharedMemory = Marshal.PtrToStringUni(_rawSharedMemory);
            return m_intelClientProxy.CPCreateStream(_callerPid, ppSharedMemory, rawSharedMemory, _wupMode, _wupEvent);
        }

        /// <summary>
        /// Like V2 but also passes the application GUID, and it forwards to the proxy's
        /// CpCreateStream overload instead of CPCreateStream.
        /// </summary>
        private uint CPCreateStreamV3(Guid _applicationGuid, uint _callerPid,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _ppSharedMemory,
            [MarshalAs(UnmanagedType.LPWStr)] IntPtr _rawSharedMemory, uint _wovMode,
            IntPtr _wupEvent)
        {
            string ppSharedMemory = Marshal.PtrToStringUni(_ppSharedMemory);
            string rawSharedMemory = Marshal.PtrToStringUni(_rawSharedMemory);
            return m_intelClientProxy.CpCreateStream(_applicationGuid, _callerPid, ppSharedMemory, rawSharedMemory, _wovMode, _wupEvent);
        }

        /// <summary>
        /// Pass-through: the proxy's return value goes straight back to native code.
        /// </summary>
        private uint CPDestroyStream(uint _callerPid)
        {
            return m_intelClientProxy.CPDestroyStream(_callerPid);
        }

        private uint CPStart(uint _callerPid)
        {
            return m_intelClientProxy.CPStart(_callerPid);
        }

        /// <summary>
        /// _arm is forwarded unchanged; its meaning is decided by the proxy.
        /// </summary>
        private uint CPStop(uint _callerPid, bool _arm)
        {
            return m_intelClientProxy.CPStop(_callerPid, _arm);
        }

        /// <summary>
        /// The buffer pointer and the ref size go straight to the proxy, so the proxy reads the
        /// caller's capacity and writes back the size, with nothing checked here.
        /// </summary>
        private uint CPGetBuffer(uint _callerPid, bool _usePpStream, IntPtr _buffer, ref uint _bufferSize)
        {
            return m_intelClientProxy.CPGetBuffer(_callerPid, _usePpStream, _buffer, ref _bufferSize);
        }

        /// <summary>
        /// The out parameters are bound directly to the proxy's outs. The interop marshaler copies
        /// them back to the native caller when the callback returns.
        /// </summary>
        private uint CPEventQuery(uint _callerPid, out uint _onsetBegin, out uint _onsetEnd,
            out bool _onsetDiscontinuous,
            out uint _keyPhraseBegin, out uint _keyPhraseEnd, out uint _discontinuity, out ushort _keyPhraseId,
            out short _svScore,
            out short _kpdScore)
        {
            return m_intelClientProxy.CPEventQuery(_callerPid, out _onsetBegin, out _onsetEnd,
                out _onsetDiscontinuous,
                out _keyPhraseBegin, out _keyPhraseEnd, out _discontinuity, out _keyPhraseId, out _svScore,
                out _kpdScore);
        }

        /// <summary>
        /// Unlike the other query callbacks, the result comes back through a raw pointer, so it is
        /// written with StructureToPtr, and only when the proxy returns 0.
        /// </summary>
        private uint CPFarfieldSupportQuery(IntPtr _isFarfieldSupported)
        {
            bool isFarfieldSupported;
            uint retVal = m_intelClientProxy.CPFarfieldSupportQuery(out isFarfieldSupported);

            if (retVal == 0)
            {
                Marshal.StructureToPtr(isFarfieldSupported, _isFarfieldSupported, true);
            }

            return retVal;
        }

        /// <summary>
        /// Uses the same success-only write pattern for five values. None of the pointers is
        /// checked for zero, so all five must be valid when the proxy succeeds.
        /// </summary>
        private uint CPAudioFormatQuery(IntPtr _micChannelsCount, IntPtr _refChannelsCount, IntPtr _bitDepth,
                IntPtr _containerSize, IntPtr _rsvd)
        {
            // Locals receive the proxy's outs before anything touches native memory, so a failed
            // query leaves the caller's buffers unchanged.
            uint micChannelsCount, refChannelsCount, bitDepth, containerSize, rsvd;
            uint retVal = m_intelClientProxy.CPAudioFormatQuery(out micChannelsCount, out refChannelsCount, out bitDepth,
                out containerSize, out rsvd);

            if (retVal == 0)
            {
                Marshal.StructureToPtr(micChannelsCount, _micChannelsCount, true);
                Marshal.StructureToPtr(refChannelsCount, _refChannelsCount, true);
                Marshal.StructureToPtr(bitDepth, _bitDepth, true);
                Marshal.StructureToPtr(containerSize, _containerSize, true);
                Marshal.StructureToPtr(rsvd, _rsvd, true);
            }

            return retVal;
        }

        /// <summary>
        /// Version numbers flow through the out parameters directly, with the proxy's return code
        /// passed back as is.
        /// </summary>
        private uint CPApiVersionQuery(out uint _major, out uint _minor)
        {
            return m_intelClientProxy.CPApiVersionQuery(out _major, out _minor);
        }
    }
}
