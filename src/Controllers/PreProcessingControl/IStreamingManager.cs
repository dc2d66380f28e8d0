using System;
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;
using CalrinoAudioTypes;

namespace MiteRia.Controllers.PreProcessingControl
{
    /// <summary>
    /// The pre-processed and the raw streaming client of one assistant's stream, fed together.
    /// </summary>
    public interface IStreamingManager
    {
        bool IsProcessing { get; }
        bool IsConfigured { get; }
        bool IsInitialized { get; }
        SpeechFormat SpeechInputFormat { get; }
        DetectionData DetectionData { get; }

        eAudioErrorCodes Initialize(uint _micChannelsCount, uint _refChannelsCount, ushort _inputContainerSize, ushort _outputContainerSize, INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? _micArrayGeometry = null);
        void Uninitialize();
        eAudioErrorCodes Configure(byte[] _configBlob);
        void PrepareDetectionDataBuffer(DetectionData _detectionData, BufferMetadata _bufferMetadata);
        eAudioErrorCodes Reset();
        void GetPpData(IntPtr _buffer, ref uint _size);
        void GetRawData(IntPtr _buffer, ref uint _size);
        eAudioErrorCodes Process(BufferMetadata _bufferMetadata);
    }
}
