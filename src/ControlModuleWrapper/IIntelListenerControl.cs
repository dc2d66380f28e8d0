/*
 * Contract for listener streams, with most calls keyed by a pid. A stream is created over named
 * memory regions for preprocessed and raw data, and can then be opened, started, stopped, reset or
 * destroyed. It can also be queried for notifications, buffer metadata, detection data and speech
 * mode.
 */
using System.Threading;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper
{
    public interface IIntelListenerControl
    {
        void LCloseAllSessions();
        void LCreateStream(uint _pid, string _ppMemoryName, string _rawMemoryName, uint _channelsCount, eIntcSpeechMode _speechMode, bool _enablePreprocessing);
        void LDestroyStream(uint _pid);
        void LStart(uint _pid);
        void LStop(uint _pid);
        void LCfg(bool _stopStreamingOnWup, uint _keyPhraseDetectionSensitivity, string _sDataBlobFilePath, string _sDataReservedFilePath);
        void LRead(uint _pid, out double _performanceDiff);
        void LQueryNotif(uint _pid, out eIntcEventNotificationType _notificationType);
        void LGetBufferMetadata(uint _pid, out BufferMetadata _bufferMetadata);
        void LGetDetectionData(uint _pid, out DataTypes.StreamingSession.DetectionData _detectionData);
        void LOpenStream(uint _pid);
        /// <summary>
        /// Returns a WaitHandle for the pid's stream, so a caller can block on it instead of
        /// polling.
        /// </summary>
        WaitHandle LWaitHandle(uint _pid);
        void LQuerySpeechMode(uint _pid, out eIntcSpeechMode _speechMode);
        void LReset(uint _pid);
    }
}
