/*
 * Declares a COM-visible interface, under a fixed GUID, through which a client process queries
 * audio capabilities and drives its own capture stream. Each method returns a uint status code and
 * hands back its data through out or ref parameters. Stream calls are keyed by the caller's
 * process id.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Proxy
{
    [ComVisible(true)]
    [Guid("3EF8AF1B-FE36-4521-B8A3-78BA6714BC84")]
    public interface IIntelClientProxy
    {
        uint CPQuery(Guid _applicationGuid, uint _callerPid, out string _preprocessingVendor,
            out bool _dspPreprocessingAvailable, out bool _dinglessModeAvailable, out bool _csWupDetectionAvailable,
            out uint _micArrayChannels, out uint _loopbackChannels, out uint _defaultPreprocessingValue,
            out uint _ksMicCoordArrayLen);

        uint CPMicArrayQuery(uint _callerPid, ref INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _micArrayGeometry);

        uint CPCreateStream(uint _callerPid, string _sharedMemoryName, uint _wovMode, uint _streamType, IntPtr _wupEvent);

        /// <summary>
        /// The create overloads differ in how shared memory is named: one name plus a stream type,
        /// or separate preprocessed and raw names. CpCreateStream also ties the stream to an
        /// application GUID.
        /// </summary>
        uint CPCreateStream(uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent);

        uint CpCreateStream(Guid _applicationGuid, uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent);

        uint CPDestroyStream(uint _callerPid);

        uint CPStart(uint _callerPid);

        uint CPStop(uint _callerPid, bool _arm);

        /// <summary>
        /// _bufferSize is passed by ref, so it carries a size in and can carry one back.
        /// </summary>
        uint CPGetBuffer(uint _callerPid, bool _usePpStream, IntPtr _buffer, ref uint _bufferSize);

        uint CPEventQuery(uint _callerPid, out uint _onsetBegin, out uint _onsetEnd,
            out bool _onsetDiscontinuous, out uint _keyPhraseBegin, out uint _keyPhraseEnd,
            out uint _discontinuity, out ushort _keyPhraseId, out short _svScore, out short _kpdScore);

        uint CPAudioFormatQuery(out uint _micChannelsCount, out uint _refChannelsCount, out uint _bitDepth,
            out uint _containerSize, out uint _rsvd);

        uint CPFarfieldSupportQuery(out bool _isFarfieldSupported);

        uint CPApiVersionQuery(out uint _major, out uint _minor);
    }
}
