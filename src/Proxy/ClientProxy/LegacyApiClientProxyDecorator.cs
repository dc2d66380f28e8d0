/*
 * Implements the legacy client proxy API by building the shared base implementation with version
 * 1.4. It refuses exactly two calls: CPAudioFormatQuery and the CPCreateStream overload that takes
 * an application Guid. Each refusal logs a verbose message and returns
 * AUDIO_ERROR_INTERFACE_VERSION_TOO_LOW without reaching the base. Every other override forwards
 * its arguments to the base unchanged. CPApiVersionQuery is not overridden, so the base handles it
 * directly.
 */
using System;

using MiteRia.Controllers;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Proxy.ApiVersionSelection;
using MiteRia.MultiPa.WovSessions;

namespace MiteRia.Proxy.ClientProxy
{
    [ApiSwitchTrigger(ClientProxyApiState.LegacyApiMode)]
    public class LegacyApiClientProxyDecorator : IntelClientProxyImplementation
    {
        /// <summary>
        /// Passed to the base constructor as the major and minor version.
        /// Version2xApiClientProxyDecorator passes 2 and 2 here instead.
        /// </summary>
        public const uint INTEL_AUDIO_API_VERSION_MAJOR = 1;
        public const uint INTEL_AUDIO_API_VERSION_MINOR = 4;

        /// <summary>
        /// The control and session manager go straight to the base, and this class keeps no fields
        /// of its own.
        /// </summary>
        public LegacyApiClientProxyDecorator(IControl _control, IWovSessionManager _wovSessionManager) : 
            base(INTEL_AUDIO_API_VERSION_MAJOR, INTEL_AUDIO_API_VERSION_MINOR, _control, _wovSessionManager, null)
        {
        }

        /// <summary>
        /// Refused under the legacy API. Every out value is set to zero because C# requires out
        /// parameters to be assigned before returning, and no base call is made.
        /// </summary>
        public override uint CPAudioFormatQuery(out uint _micChannelsCount, out uint _refChannelsCount, out uint _bitDepth, out uint _containerSize, out uint _rsvd)
        {
            _micChannelsCount = 0;
            _refChannelsCount = 0;
            _bitDepth = 0;
            _containerSize = 0;
            _rsvd = 0;
            // The enum member is formatted by name into the message and then cast to uint for the
            // return code.
            AudioServiceLogger.Instance.LogVerboseMessage("CPAudioFormatQuery rejected. " +
                string.Format("Reason - {0}.", CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_LOW), ServiceLogComponentsMask.AudioService);
            return (uint)CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_LOW;
        }

        /// <summary>
        /// Both overloads without a Guid are tagged LegacyApiMode in IntelClientProxy and pass
        /// straight to the base.
        /// </summary>
        public override uint CPCreateStream(uint _callerPid, string _sharedMemoryName, uint _wovMode, uint _streamType, IntPtr _wupEvent)
        {
            return base.CPCreateStream(_callerPid, _sharedMemoryName, _wovMode, _streamType, _wupEvent);
        }

        public override uint CPCreateStream(uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent)
        {
            return base.CPCreateStream(_callerPid, _ppSharedMemory, _rawSharedMemory, _wovMode, _wupEvent);
        }

        /// <summary>
        /// This Guid overload is tagged Vesion2xMode in IntelClientProxy. Here it returns the
        /// too-low error without calling the base, so no stream is created.
        /// </summary>
        public override uint CPCreateStream(Guid _applicationGuid, uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("CPCreateStream(Guid, uint, string, string, uint, IntPtr) rejected. " +
                string.Format("Reason - {0}.", CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_LOW), ServiceLogComponentsMask.AudioService);
            return (uint)CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_INTERFACE_VERSION_TOO_LOW;
        }

        /// <summary>
        /// The remaining overrides only forward to the base and add no checks, so their results are
        /// the base's results.
        /// </summary>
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

        /// <summary>
        /// Passed through even though IntelClientProxy tags CPGetBuffer as Vesion2xMode.
        /// </summary>
        public override uint CPGetBuffer(uint _callerPid, bool _usePpStream, IntPtr _buffer, ref uint _bufferSize)
        {
            return base.CPGetBuffer(_callerPid, _usePpStream, _buffer, ref _bufferSize);
        }

        public override uint CPMicArrayQuery(uint _callerPid, ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry)
        {
            return base.CPMicArrayQuery(_callerPid, ref _micArrayGeometry);
        }

        public override uint CPQuery(Guid _applicationGuid, uint _callerPid, out string _preprocessingVendor, out bool _dspPreprocessingAvailable, out bool _dinglessModeAvailable, out bool _csWupDetectionAvailable, out uint _micArrayChannels, out uint _loopbackChannels, out uint _defaultPreprocessingValue, out uint _ksMicCoordArrayLen)
        {
            return base.CPQuery(_applicationGuid, _callerPid, out _preprocessingVendor, out _dspPreprocessingAvailable,
                out _dinglessModeAvailable, out _csWupDetectionAvailable, out _micArrayChannels, out _loopbackChannels,
                out _defaultPreprocessingValue, out _ksMicCoordArrayLen);
        }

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
