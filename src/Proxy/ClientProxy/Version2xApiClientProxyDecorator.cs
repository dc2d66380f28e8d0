/*
 * Implements the version 2.x client proxy API on the same base class as the legacy decorator, with
 * version 2.2. It refuses three calls that the legacy decorator accepts: CPQuery and the two
 * CPCreateStream overloads without an application Guid. Each refusal logs a verbose message and
 * returns AUDIO_ERROR_INTERFACE_VERSION_TOO_HIGH. CPAudioFormatQuery and the Guid overload of
 * CPCreateStream, which the legacy decorator refuses, pass through to the base here. All remaining
 * overrides forward unchanged, and CPApiVersionQuery is left to the base.
 */
using System;
using MiteRia.Controllers;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Proxy.ApiVersionSelection;
using MiteRia.MultiPa.WovSessions;

namespace MiteRia.Proxy.ClientProxy
{
    [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
    public class Version2xApiClientProxyDecorator : IntelClientProxyImplementation
    {
        /// <summary>
        /// Handed to the base as major 2 and minor 2, compared with 1 and 4 in
        /// LegacyApiClientProxyDecorator.
        /// </summary>
        public const uint INTEL_AUDIO_V2_API_VERSION_MAJOR = 2;
        public const uint INTEL_AUDIO_V2_API_VERSION_MINOR = 2;

        /// <summary>
        /// Uses the same base arguments as the legacy decorator apart from the version pair,
        /// including the trailing null.
        /// </summary>
        public Version2xApiClientProxyDecorator(IControl _control, IWovSessionManager _wovSessionManager) : 
            base(INTEL_AUDIO_V2_API_VERSION_MAJOR, INTEL_AUDIO_V2_API_VERSION_MINOR, _control, _wovSessionManager, null)
        {
        }

        /// <summary>
        /// Accepted here, while LegacyApiClientProxyDecorator refuses it with the too-low error.
        /// </summary>
        public override uint CPAudioFormatQuery(out uint _micChannelsCount, out uint _refChannelsCount, out uint _bitDepth, out uint _containerSize, out uint _rsvd)
        {
            return base.CPAudioFormatQuery(out _micChannelsCount, out _refChannelsCount, out _bitDepth, out _containerSize, out _rsvd);
        }

        /// <summary>
        /// This overload takes a single _sharedMemoryName and is tagged LegacyApiMode in
        /// IntelClientProxy. It is rejected before any base work, so no stream is created for
        /// _callerPid.
        /// </summary>
        public override uint CPCreateStream(uint _callerPid, string _sharedMemoryName, uint _wovMode, uint _streamType, IntPtr _wupEvent)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("CPCreateStream(uint, string, uint, uint, IntPtr) rejected. " +
                string.Format("Reason - {0}.", CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_HIGH), ServiceLogComponentsMask.AudioService);
            return (uint)CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_HIGH;
        }

        /// <summary>
        /// The overload taking _ppSharedMemory and _rawSharedMemory without a Guid is rejected the
        /// same way. Under this decorator, only the Guid overload reaches the base to create a
        /// stream.
        /// </summary>
        public override uint CPCreateStream(uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("CPCreateStream(uint, string, string, uint, IntPtr) rejected. " +
                string.Format("Reason - {0}.", CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_HIGH), ServiceLogComponentsMask.AudioService);
            return (uint)CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_HIGH;
        }

        /// <summary>
        /// Forwarded to the base with the application Guid and both shared memory names intact.
        /// </summary>
        public override uint CPCreateStream(Guid _applicationGuid, uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent)
        {
            return base.CPCreateStream(_applicationGuid, _callerPid, _ppSharedMemory, _rawSharedMemory, _wovMode, _wupEvent);
        }

        public override uint CPDestroyStream(uint _callerPid)
        {
            return base.CPDestroyStream(_callerPid);
        }

        public override uint CPEventQuery(uint _callerPid, out uint _onsetBegin, out uint _onsetEnd, out bool _onsetDiscontinuous, out uint _keyPhraseBegin, out uint _keyPhraseEnd, out uint _discontinuity, out ushort _keyPhraseId, out short _svScore, out short _kpdScore)
        {
            return base.CPEventQuery(_callerPid, out _onsetBegin, out _onsetEnd, out _onsetDiscontinuous, out _keyPhraseBegin, out _keyPhraseEnd, out _discontinuity, out _keyPhraseId, out _svScore, out _kpdScore);
        }

        public override uint CPFarfieldSupportQuery(out bool _isFarfieldSupported)
        {
            return base.CPFarfieldSupportQuery(out _isFarfieldSupported);
        }

        public override uint CPGetBuffer(uint _callerPid, bool _usePpStream, IntPtr _buffer, ref uint _bufferSize)
        {
            return base.CPGetBuffer(_callerPid, _usePpStream, _buffer, ref _bufferSize);
        }

        public override uint CPMicArrayQuery(uint _callerPid, ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry)
        {
            return base.CPMicArrayQuery(_callerPid, ref _micArrayGeometry);
        }

        /// <summary>
        /// CPQuery is refused under 2.x. All eight out values get defaults (false, 0 and an empty
        /// vendor string) because C# requires them to be assigned before returning.
        /// </summary>
        public override uint CPQuery(Guid _applicationGuid, uint _callerPid, out string _preprocessingVendor, out bool _dspPreprocessingAvailable, out bool _dinglessModeAvailable, out bool _csWupDetectionAvailable, out uint _micArrayChannels, out uint _loopbackChannels, out uint _defaultPreprocessingValue, out uint _ksMicCoordArrayLen)
        {
            _preprocessingVendor = "";
            _dspPreprocessingAvailable = false;
            _dinglessModeAvailable = false;
            _csWupDetectionAvailable = false;
            _micArrayChannels = 0;
            _loopbackChannels = 0;
            _ksMicCoordArrayLen = 0;
            _defaultPreprocessingValue = 0;
            // The log text names the method and the error enum member, and the same member is then
            // returned as uint.
            AudioServiceLogger.Instance.LogVerboseMessage("CPQuery rejected. " +
                string.Format("Reason - {0}.", CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_HIGH), ServiceLogComponentsMask.AudioService);
            return (uint)CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_HIGH;
        }

        /// <summary>
        /// Start, stop, event, buffer and mic-array calls forward unchanged, as they do in the
        /// legacy decorator.
        /// </summary>
        public override uint CPStart(uint _callerPid)
        {
            return base.CPStart(_callerPid);
        }

        public override uint CPStop(uint _callerPid, bool _arm)
        {
            return base.CPStop(_callerPid, _arm);
        }
    }
}
