/*
 * Declares a wrapper over a capture audio stream for one endpoint device. It instantiates by
 * device id, checks a wave format or initializes with one plus an event handle, then starts, stops
 * or resets the stream and reads packets. Every declared member reports success as a bool, with
 * data passed out through parameters.
 */
namespace MiteRia.ControlModuleWrapper.CaptureAudioClient
{
    using System;
    using System.Threading;
    using static MiteRia.DataTypes.AudioClientTypes;

    /// <summary>
    /// Exposes a capture audio stream.
    /// </summary>
    public interface ICaptureAudioClientWrapper : IDisposable
    {
        bool Instantiate(string _endpointDeviceId, bool _isSpeechModeSupported, bool _isIntegratedArray);

        bool IsFormatSupported(AUDCLNT_SHAREMODE _shareMode, CalrinoAudioTypes.WaveFormatEx _format,
            ref CalrinoAudioTypes.WaveFormatEx _closestMatch);

        bool Initialize(CalrinoAudioTypes.WaveFormatEx _streamFormat, EventWaitHandle _bufferEvent);

        bool StartStream();

        bool StopStream();

        bool ResetStream();

        bool GetNextPacketSize(out uint _numFramesInNextPacket);

        /// <summary>
        /// GetBuffer hands out a buffer pointer with its frame count, flags, and device and
        /// performance-counter positions. ReleaseBuffer takes back the count of frames read.
        /// </summary>
        bool GetBuffer(out IntPtr _buffer, out uint _numFramesToRead, out uint _flags,
            out ulong _devicePosition, out ulong _qpcPosition);

        bool ReleaseBuffer(uint _numFramesRead);

    }
}
