using System;
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;

namespace MiteRia.Controllers.StreamAndNotifications
{
    /// <summary>
    /// A key phrase detection: what was detected, where it is in the stream buffer, and for which
    /// voice assistant.
    /// </summary>
    public class DetectionEventArgs : EventArgs
    {
        public DetectionEventArgs(DetectionData _detectionData, BufferMetadata _bufferMetadata, Guid _voiceAssistantId)
        {
            DetectionData = _detectionData;
            BufferMetadata = _bufferMetadata;
            VoiceAssistantId = _voiceAssistantId;
        }

        public DetectionData DetectionData { get; }

        public BufferMetadata BufferMetadata { get; }

        public Guid VoiceAssistantId { get; }
    }

    /// <summary>
    /// The state the driver reports for the Cortana stream.
    /// </summary>
    public class CortanaEventArgs : EventArgs
    {
        public CortanaEventArgs(CortanaStatusType _cortanaStatus)
        {
            CortanaStatus = _cortanaStatus;
        }

        public CortanaStatusType CortanaStatus { get; }
    }
}
