/*
 * Client proxy contract for querying, creating, starting, stopping and reading audio streams, and
 * every method returns a uint status. Most calls are keyed by the caller's process id. CPQuery and
 * one CPCreateStream overload also take an application Guid, while the audio format, farfield and
 * API version queries take neither.
 */
using MiteRia.DataTypes;
using System;

namespace MiteRia.Proxy.ClientProxy
{
    public interface IIntelClientProxy
    {
        uint CPQuery(Guid _applicationGuid, uint _callerPid, out string _preprocessingVendor, out bool _dspPreprocessingAvailable, out bool _dinglessModeAvailable, out bool _csWupDetectionAvailable, out uint _micArrayChannels, out uint _loopbackChannels, out uint _defaultPreprocessingValue, out uint _ksMicCoordArrayLen);
        uint CPMicArrayQuery(uint _callerPid, ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry);
        /// <summary>
        /// The three overloads take either one shared memory name plus a stream type, or separate
        /// _ppSharedMemory and _rawSharedMemory names, and the last one adds an application Guid.
        /// </summary>
        uint CPCreateStream(uint _callerPid, string _sharedMemoryName, uint _wovMode, uint _streamType, IntPtr _wupEvent);
        uint CPCreateStream(uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent);
        uint CPCreateStream(Guid _applicationGuid, uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent);
        uint CPDestroyStream(uint _callerPid);
        uint CPStart(uint _callerPid);
        uint CPStop(uint _callerPid, bool _arm);
        /// <summary>
        /// The caller supplies the buffer pointer and passes its size by ref, so the implementation
        /// can write a size back.
        /// </summary>
        uint CPGetBuffer(uint _callerPid, bool _usePpStream, IntPtr _buffer, ref uint _bufferSize);
        uint CPEventQuery(uint _callerPid, out uint _onsetBegin, out uint _onsetEnd, out bool _onsetDiscontinuous, out uint _keyPhraseBegin, out uint _keyPhraseEnd, out uint _discontinuity, out ushort _keyPhraseId, out short _svScore, out short _kpdScore);
        uint CPAudioFormatQuery(out uint _micChannelsCount, out uint _refChannelsCount, out uint _bitDepth, out uint _containerSize, out uint _rsvd);
        uint CPFarfieldSupportQuery(out bool _isFarfieldSupported);

        uint CPApiVersionQuery(out uint _major, out uint _minor);
    }
}
