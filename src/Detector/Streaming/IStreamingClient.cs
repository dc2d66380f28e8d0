/*
 * Starts and stops streaming per module id, after initialization with a stream-error callback.
 */
namespace MiteRia.Detector.Streaming
{
    using System;

    public interface IStreamingClient
    {
        bool Initialize(Action _streamErrorCallback);
        bool StartStreaming(Guid _moduleId);
        bool StopStreaming(Guid _moduleId);
    }
}
