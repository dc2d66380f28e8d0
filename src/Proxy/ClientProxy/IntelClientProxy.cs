/*
 * Forwards every client proxy call to whichever implementation the version selector currently
 * returns, after first notifying the selector. The selector is both the source of that
 * implementation and, seen as INotify, the visitor that registers this object as a trigger in the
 * constructor. Each public method calls Notify and then GetClientProxy, so anything the
 * notification changes in the selector is already in place when that same call fetches its target.
 * Each method carries an ApiSwitchTrigger attribute naming LegacyApiMode, Vesion2xMode or
 * Inconclusive, and all of them are marked NoInlining. Return codes and out and ref values come
 * straight back from the chosen implementation.
 */
using System;
using MiteRia.Proxy.ApiVersionSelection;
using System.Runtime.CompilerServices;
using MiteRia.DataTypes;

namespace MiteRia.Proxy.ClientProxy
{
    /// <summary>
    /// Holds no audio state of its own, only two references to the same selector object.
    /// </summary>
    public class IntelClientProxy : IIntelClientProxy
    {
        /// <summary>
        /// This is the selector seen through INotify. It is null only when a null selector was
        /// passed in, and then every Notify call is skipped.
        /// </summary>
        private INotify m_visitor;
        private IClientProxyApiVersionSelector m_clientProxyApiVersionSelector;

        /// <summary>
        /// With a null selector, registration and Notify are skipped, but the first forwarded call
        /// dereferences the null selector field and throws NullReferenceException.
        /// </summary>
        public IntelClientProxy(IClientProxyApiVersionSelector _clientProxyApiVersionSelector)
        {
            m_clientProxyApiVersionSelector = _clientProxyApiVersionSelector;
            // Assigned without a cast, so the selector type converts implicitly to INotify, and
            // both fields point to one object.
            m_visitor = _clientProxyApiVersionSelector;
            // Registration hands this instance to the selector before the constructor returns, so
            // it happens before any method here can be called.
            m_visitor?.RegisterTrigger(this);
        }

        /// <summary>
        /// NoInlining keeps this method as its own frame on the call stack while Notify runs. The
        /// same pair of attributes repeats on every method below, with only the ApiSwitchTrigger
        /// state changing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.LegacyApiMode)]
        public uint CPQuery(Guid _applicationGuid, uint _callerPid, out string _preprocessingVendor, out bool _dspPreprocessingAvailable, out bool _dinglessModeAvailable, out bool _csWupDetectionAvailable, out uint _micArrayChannels, out uint _loopbackChannels, out uint _defaultPreprocessingValue, out uint _ksMicCoordArrayLen)
        {
            // Notify must run before GetClientProxy. If it changes the selected implementation,
            // this same call already goes to the new one.
            m_visitor?.Notify();
            // The selected implementation fills the out values, and its return code, including any
            // error code, is passed back unchanged.
            return m_clientProxyApiVersionSelector.GetClientProxy().CPQuery(
                _applicationGuid, _callerPid, out _preprocessingVendor, out _dspPreprocessingAvailable, out _dinglessModeAvailable,
                out _csWupDetectionAvailable, out _micArrayChannels, out _loopbackChannels,
                out _defaultPreprocessingValue, out _ksMicCoordArrayLen);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Inconclusive)]
        public uint CPMicArrayQuery(uint _callerPid, ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPMicArrayQuery(_callerPid, ref _micArrayGeometry);
        }

        /// <summary>
        /// This is one of three CPCreateStream overloads. Only this one, which takes an application
        /// Guid, is tagged Vesion2xMode; the other two are tagged LegacyApiMode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint CPCreateStream(Guid _applicationGuid, uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPCreateStream(
                _applicationGuid, _callerPid, _ppSharedMemory, _rawSharedMemory, _wovMode, _wupEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.LegacyApiMode)]
        public uint CPCreateStream(uint _callerPid, string _sharedMemoryName, uint _wupMode, uint _streamType, IntPtr _wupEvent)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPCreateStream(_callerPid, _sharedMemoryName, _wupMode, _streamType, _wupEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.LegacyApiMode)]
        public uint CPCreateStream(uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wupMode, IntPtr _wupEvent)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPCreateStream(_callerPid, _ppSharedMemory, _rawSharedMemory, _wupMode, _wupEvent);
        }

        /// <summary>
        /// Tagged Inconclusive, like CPStart, CPStop, CPMicArrayQuery, CPEventQuery,
        /// CPFarfieldSupportQuery and CPApiVersionQuery.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Inconclusive)]
        public uint CPDestroyStream(uint _callerPid)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPDestroyStream(_callerPid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Inconclusive)]
        public uint CPStart(uint _callerPid)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPStart(_callerPid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Inconclusive)]
        public uint CPStop(uint _callerPid, bool _arm)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPStop(_callerPid, _arm);
        }

        /// <summary>
        /// Tagged Vesion2xMode, although LegacyApiClientProxyDecorator passes this call through to
        /// its base. _bufferSize is ref, so the implementation can write a size back to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint CPGetBuffer(uint _callerPid, bool _usePpStream, IntPtr _buffer, ref uint _bufferSize)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPGetBuffer(_callerPid, _usePpStream, _buffer, ref _bufferSize);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Inconclusive)]
        public uint CPEventQuery(uint _callerPid, out uint _onsetBegin, out uint _onsetEnd, out bool _onsetDiscontinuous, out uint _keyPhraseBegin, out uint _keyPhraseEnd, out uint _discontinuity, out ushort _keyPhraseId, out short _svScore, out short _kpdScore)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPEventQuery(_callerPid, out _onsetBegin, out _onsetEnd, out _onsetDiscontinuous, out _keyPhraseBegin, out _keyPhraseEnd, out _discontinuity, out _keyPhraseId, out _svScore, out _kpdScore);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Inconclusive)]
        public uint CPFarfieldSupportQuery(out bool _isFarfieldSupported)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPFarfieldSupportQuery(out _isFarfieldSupported);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint CPAudioFormatQuery(out uint _micChannelsCount, out uint _refChannelsCount, out uint _bitDepth, out uint _containerSize, out uint _rsvd)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPAudioFormatQuery(out _micChannelsCount, out _refChannelsCount, out _bitDepth, out _containerSize, out _rsvd);
        }

        /// <summary>
        /// The version numbers come from whichever implementation is selected when the call
        /// arrives, not from anything stored here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Inconclusive)]
        public uint CPApiVersionQuery(out uint _major, out uint _minor)
        {
            m_visitor?.Notify();
            return m_clientProxyApiVersionSelector.GetClientProxy().CPApiVersionQuery(out _major, out _minor);
        }
    }
}
