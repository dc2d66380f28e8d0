/*
 * Holds one client's detection stream around a streaming manager and the client's wake-up event. A
 * detection stores its data, has the manager prepare and process the detection buffer, then
 * signals the event with success. While Start has set the streaming flag, each later buffer passed
 * to ProcessData is processed too; Stop clears the flag, detection data and result and resets the
 * manager. One lock guards the detection data, the flag and the manager calls, while SetEvent and
 * the audio reads run outside it; Dispose uninitializes the manager and disposes the event once.
 */
using System;
using System.Threading;
using CalrinoAudioTypes;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;
using MiteRia.Logger;

namespace MiteRia.MultiPa.WovSessions
{
    /// <summary>
    /// One voice assistant client's detection stream: a detection for the assistant buffers its
    /// audio in the streaming manager and signals the client's wake-up event; the client then reads
    /// the audio while it streams.
    /// </summary>
    public class WovSession : IWovSession
    {
        private readonly IStreamingManager m_streamingManager;
        /// <summary>
        /// Owned by the session: Dispose disposes it and SetEvent stops signalling it after that;
        /// when null, results are only recorded.
        /// </summary>
        private readonly EventWaitHandle m_wakeUpEvent;
        private readonly object m_lock = new object();
        private DetectionData m_detectionData;
        /// <summary>
        /// Set by Start and cleared by Stop and Dispose; ProcessData drops buffers while it is
        /// false, but HandleDetection processes its buffer regardless.
        /// </summary>
        private bool m_isStreaming;
        private bool m_disposed;

        public WovSession(PersonalAssistant _assistant, uint _pid, int _sessionId, eIntcSpeechMode _speechMode, IStreamingManager _streamingManager, EventWaitHandle _wakeUpEvent)
        {
            Assistant = _assistant;
            Pid = _pid;
            SessionId = _sessionId;
            SpeechMode = _speechMode;
            m_streamingManager = _streamingManager;
            m_wakeUpEvent = _wakeUpEvent;
            // PENDING is what the client's event query reports until a detection or an error
            // records another result.
            LastError = eAudioErrorCodes.AUDIO_ERROR_PENDING;
            IsActive = true;
        }

        public PersonalAssistant Assistant { get; }

        public uint Pid { get; }

        public int SessionId { get; }

        public eIntcSpeechMode SpeechMode { get; }

        public bool IsActive { get; private set; }

        public eAudioErrorCodes LastError { get; private set; }

        public DetectionData DetectionData
        {
            get
            {
                lock (m_lock)
                {
                    return m_detectionData;
                }
            }
        }

        public eAudioErrorCodes Initialize(KsStatus _deviceConfiguration, INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? _micArrayGeometry)
        {
            // The client reads 16-bit audio whatever the device's container is.
            return m_streamingManager.Initialize(_deviceConfiguration.ChannelsCount, _deviceConfiguration.RefChannelsCount,
                _deviceConfiguration.ContainerSize, 16, _micArrayGeometry);
        }

        public eAudioErrorCodes Configure(byte[] _ppConfiguration)
        {
            // A null or empty configuration leaves the manager as it is and counts as success.
            return _ppConfiguration == null || _ppConfiguration.Length == 0
                ? eAudioErrorCodes.AUDIO_SUCCESS
                : m_streamingManager.Configure(_ppConfiguration);
        }

        public eAudioErrorCodes Start()
        {
            lock (m_lock)
            {
                m_isStreaming = true;
                return eAudioErrorCodes.AUDIO_SUCCESS;
            }
        }

        /// <summary>
        /// Stops streaming; what was buffered is dropped, and the next detection starts anew.
        /// </summary>
        public eAudioErrorCodes Stop()
        {
            lock (m_lock)
            {
                m_isStreaming = false;
                m_detectionData = new DetectionData();
                LastError = eAudioErrorCodes.AUDIO_ERROR_PENDING;
                // The flag, detection data and result are cleared before Reset runs, so they stay
                // cleared even when Reset fails; Reset's code is the result of Stop.
                return m_streamingManager.Reset();
            }
        }

        public void HandleDetection(DetectionData _detectionData, BufferMetadata _bufferMetadata)
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Key phrase detected for {Assistant.Acronym}, pid: {Pid}.", ServiceLogComponentsMask.AudioService);
                m_detectionData = _detectionData;
                m_streamingManager.PrepareDetectionDataBuffer(_detectionData, _bufferMetadata);
                m_streamingManager.Process(_bufferMetadata);
            }

            // The event is set after the lock is released, so the detection data and buffered
            // audio are already in place when the client wakes and reads them.
            SetEvent(eAudioErrorCodes.AUDIO_SUCCESS);
        }

        public void ProcessData(BufferMetadata _bufferMetadata)
        {
            lock (m_lock)
            {
                if (m_isStreaming)
                {
                    var result = m_streamingManager.Process(_bufferMetadata);
                    if (result != eAudioErrorCodes.AUDIO_SUCCESS)
                    {
                        AudioServiceLogger.Instance.LogWarningMessage($"{Assistant.Acronym} stream processing failed: {result}.", ServiceLogComponentsMask.AudioService);
                    }
                }
            }
        }

        public void SetEvent(eAudioErrorCodes _result)
        {
            // The result is recorded even after Dispose; only the signal is skipped then, because
            // the event has been disposed.
            LastError = _result;
            if (!m_disposed)
            {
                m_wakeUpEvent?.Set();
            }
        }

        public void GetPpData(IntPtr _buffer, ref uint _size)
        {
            // Reads go straight to the manager without taking the session lock.
            m_streamingManager.GetPpData(_buffer, ref _size);
        }

        public void GetRawData(IntPtr _buffer, ref uint _size)
        {
            m_streamingManager.GetRawData(_buffer, ref _size);
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                // A second Dispose returns here, so the manager is uninitialized and the event
                // disposed just once.
                if (m_disposed)
                {
                    return;
                }

                m_disposed = true;
                IsActive = false;
                m_isStreaming = false;
                m_streamingManager.Uninitialize();
                m_wakeUpEvent?.Dispose();
            }
        }
    }
}
