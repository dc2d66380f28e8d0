/*
 * Declares a capture streaming client for one endpoint device. It initializes with device traits,
 * checks a format, and creates a stream that hands buffers to a pointer-and-count callback and
 * reports stream errors through a second callback.
 */
namespace MiteRia.Controllers.StreamAndNotifications.StreamingClient
{
    using System;
    using static MiteRia.DataTypes.AudioClientTypes;

    public interface ICaptureStreamingClient : IDisposable
    {
        bool Initialize(string _endpointDeviceId, bool _isSpeechModeSupported, bool _isIntegratedArray);

        bool IsFormatSupported(AUDCLNT_SHAREMODE _shareMode, CalrinoAudioTypes.WaveFormatEx _format,
            ref CalrinoAudioTypes.WaveFormatEx _closestMatch);
  
        bool CreateStream(CalrinoAudioTypes.WaveFormatEx _streamFormat, Action<IntPtr, uint> _bufferCallback, Action _streamErrorCallback);

        bool DestroyStream();
    }
}
