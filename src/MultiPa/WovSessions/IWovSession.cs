using System;
using CalrinoAudioTypes;
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;

namespace MiteRia.MultiPa.WovSessions
{
    /// <summary>
    /// One voice assistant client's detection stream: who owns it, the event the client waits on,
    /// and the audio the client reads after a detection.
    /// </summary>
    public interface IWovSession : IDisposable
    {
        PersonalAssistant Assistant { get; }

        uint Pid { get; }

        /// <summary>
        /// Windows session (user logon) the client process runs in.
        /// </summary>
        int SessionId { get; }

        eIntcSpeechMode SpeechMode { get; }

        /// <summary>
        /// True until the stream is destroyed.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// The result the client gets with its next event query.
        /// </summary>
        eAudioErrorCodes LastError { get; }

        DetectionData DetectionData { get; }

        eAudioErrorCodes Initialize(KsStatus _deviceConfiguration, INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? _micArrayGeometry);

        eAudioErrorCodes Configure(byte[] _ppConfiguration);

        eAudioErrorCodes Start();

        eAudioErrorCodes Stop();

        /// <summary>
        /// Takes a detection for this assistant: its audio is buffered for the client and the
        /// client's event is signalled.
        /// </summary>
        void HandleDetection(DetectionData _detectionData, BufferMetadata _bufferMetadata);

        void ProcessData(BufferMetadata _bufferMetadata);

        /// <summary>
        /// Records the result for the client's next event query and signals its event.
        /// </summary>
        void SetEvent(eAudioErrorCodes _result);

        void GetPpData(IntPtr _buffer, ref uint _size);

        void GetRawData(IntPtr _buffer, ref uint _size);
    }
}
