using System;
using MiteRia.DataTypes;
using MiteRia.DataTypes.Preprocessing;
using MiteRia.DataTypes.StreamingSession;

namespace MiteRia.Controllers.PreProcessingControl
{
    /// <summary>
    /// A client that takes the audio the driver writes into the shared stream buffer, processes it
    /// and keeps the result in its own buffer, from which a voice assistant reads it.
    /// </summary>
    public interface IStreamingClient
    {
        bool IsProcessing { get; }
        bool IsInitialized { get; }

        /// <summary>
        /// Format of the audio the client takes in; known once the client is initialized.
        /// </summary>
        SpeechFormat SpeechInputFormat { get; }

        IntelSstPpErrorCodes Initialize(uint _micChannelsCount, uint _refChannelsCount, ushort _inputContainerSize, ushort _outputContainerSize, INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? _micArrayGeometry = null);
        void InitializeBuffer(string _sharedMemoryName);
        void GetData(IntPtr _buffer, ref uint _size);
        IntelSstPpErrorCodes Process(BufferMetadata _bufferMetadata, DetectionData _detectionData);

        /// <summary>
        /// Processes what the stream buffer holds past the client's read position; returns the
        /// number of input bytes consumed, or -1 when processing failed.
        /// </summary>
        int Process(BufferMetadata _bufferMetadata, DetectionData _detectionData, ManagedMemoryRegion _inputData, uint _startPositionInBuffer, uint _dataLength);
        IntelSstPpErrorCodes Reset();
        void Uninitialize();
    }
}
