/*
 * Keeps the clients' sessions, at most one per process id and one per assistant, and ties them to
 * the control and the stream and notification reader given to Initialize. CreateStream initializes
 * and configures a session and, when it is the one active session, opens the reader's stream and
 * the driver's KS stream; removing the last session closes both. Reader events come in through the
 * handlers: key phrase detections go to the detected assistant's active session, preprocessed
 * buffers go to every session, and errors are signalled to all. One lock guards the list;
 * EventQuery, StopStream and StartStream hold it only for the lookup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CalrinoAudioTypes;
using MiteRia.Controllers;
using MiteRia.Controllers.StreamAndNotifications;
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;
using MiteRia.Logger;

namespace MiteRia.MultiPa.WovSessions
{
    /// <summary>
    /// Keeps the voice assistant clients' detection streams. The first stream of the service opens
    /// the driver's WoV stream and the last one to go closes it; detections and new stream data
    /// from the reader go to the session of the detected assistant.
    /// </summary>
    public class WovSessionManager : IWovSessionManager
    {
        private readonly object m_lock = new object();
        private readonly List<IWovSession> m_sessions = new List<IWovSession>();
        /// <summary>
        /// Set by Initialize; methods that use these fields without a null check throw if
        /// Initialize has not run.
        /// </summary>
        private IControl m_control;
        private IStreamAndNotificationReader m_reader;

        public void Initialize(IControl _control, IStreamAndNotificationReader _sanReader)
        {
            lock (m_lock)
            {
                // Dropping the handlers from any earlier reader first keeps a repeated Initialize
                // from leaving them on the old reader or doubling them on the same one.
                Unsubscribe();
                m_control = _control;
                m_reader = _sanReader;
                m_reader.OnKpDetectionEvent += OnKpDetection;
                m_reader.StreamingStarted += OnStreamingStarted;
                m_reader.OnErrorEvent += OnError;
            }
        }

        public IWovSession GetWovSession(PersonalAssistant _assistant, bool _activeOnly = true)
        {
            lock (m_lock)
            {
                // A null _assistant passes null to Equals and so matches no session.
                return m_sessions.FirstOrDefault(session => session.Assistant.Id.Equals(_assistant?.Id) && (!_activeOnly || session.IsActive));
            }
        }

        public eAudioErrorCodes AddWovSession(IWovSession _session)
        {
            lock (m_lock)
            {
                // A process or assistant that already has a session is refused with PENDING and
                // the list is left as is; for example, a second assistant from the same pid is
                // refused too.
                if (m_sessions.Any(session => session.Pid == _session.Pid || session.Assistant.Id.Equals(_session.Assistant.Id)))
                {
                    return eAudioErrorCodes.AUDIO_ERROR_PENDING;
                }

                m_sessions.Add(_session);
                AudioServiceLogger.Instance.LogInfoMessage($"WoV session added: {_session.Assistant.Acronym}, pid: {_session.Pid}.", ServiceLogComponentsMask.AudioService);
                return eAudioErrorCodes.AUDIO_SUCCESS;
            }
        }

        /// <summary>
        /// Sets up the session's streaming for the endpoint and, for the first session, opens the
        /// driver's WoV stream.
        /// </summary>
        public eAudioErrorCodes CreateStream(uint _pid)
        {
            lock (m_lock)
            {
                // The pid must have been added with AddWovSession first, otherwise the
                // missing-query error is returned.
                var session = GetSession(_pid);
                if (session == null)
                {
                    return eAudioErrorCodes.AUDIO_ERROR_MISSING_QUERY_FUNCTION_CALL;
                }

                var deviceConfiguration = new KsStatus();
                // The device's KS status is read fresh on every call; without it nothing is set up
                // and the session stays uninitialized.
                if (!m_control.GetKsStatus(deviceConfiguration))
                {
                    return eAudioErrorCodes.AUDIO_ERROR_HARDWARE_NOT_ENABLED;
                }

                INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? micArrayGeometry = null;
                var geometry = default(INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY);
                // Geometry goes to the session only for array-type devices whose geometry the
                // control can read; otherwise it gets null.
                if (deviceConfiguration.DeviceInfo.IsArrayType && m_control.GetMicArray(ref geometry))
                {
                    micArrayGeometry = geometry;
                }

                var result = session.Initialize(deviceConfiguration, micArrayGeometry);
                if (result == eAudioErrorCodes.AUDIO_SUCCESS)
                {
                    // Only this session is configured here; the overload taking just the KS status
                    // reconfigures every session.
                    result = ConfigurePpDllClients(new[] { session }, deviceConfiguration);
                }

                // The driver stream is opened only when this is the one active session in the
                // list; otherwise the call returns without touching the reader or the driver.
                if (result == eAudioErrorCodes.AUDIO_SUCCESS && m_sessions.Count(s => s.IsActive) == 1)
                {
                    result = OpenDriverStream(session, deviceConfiguration);
                }

                return result;
            }
        }

        public eAudioErrorCodes DestroyStream(uint _pid)
        {
            lock (m_lock)
            {
                var session = GetSession(_pid);
                if (session == null)
                {
                    return eAudioErrorCodes.AUDIO_ERROR_MISSING_QUERY_FUNCTION_CALL;
                }

                // RemoveSession disposes the session and, when it was the last one, closes the
                // driver stream.
                RemoveSession(session);
                return eAudioErrorCodes.AUDIO_SUCCESS;
            }
        }

        public eAudioErrorCodes EventQuery(uint _pid, ref DetectionData _detectionData)
        {
            var session = GetSession(_pid);
            if (session == null)
            {
                return eAudioErrorCodes.AUDIO_ERROR_MISSING_QUERY_FUNCTION_CALL;
            }

            // Data and result are read from the session in two steps; the result stays PENDING
            // until a detection or error is recorded.
            _detectionData = session.DetectionData;
            return session.LastError;
        }

        /// <summary>
        /// With _arm the driver listens for the next key phrase again.
        /// </summary>
        public eAudioErrorCodes StopStream(uint _pid, bool _arm)
        {
            var session = GetSession(_pid);
            if (session == null)
            {
                return eAudioErrorCodes.AUDIO_ERROR_MISSING_QUERY_FUNCTION_CALL;
            }

            var result = session.Stop();
            if (_arm)
            {
                // The reader is reset after the session has cleared its data, so the next
                // detection finds the session empty.
                m_reader?.ResetStreamNotifications();
            }

            return result;
        }

        public eAudioErrorCodes StartStream(uint _pid)
        {
            var session = GetSession(_pid);
            // Unlike the other pid lookups, a missing session here gives the not-started error.
            return session == null ? eAudioErrorCodes.AUDIO_ERROR_STREAM_SESSION_NOT_STARTED : session.Start();
        }

        public IStreamAndNotificationReader GetStreamAndNotificationReader()
        {
            return m_reader;
        }

        public eAudioErrorCodes ConfigurePpDllClients(IEnumerable<IWovSession> _sessions, KsStatus _deviceConfiguration)
        {
            foreach (var session in _sessions)
            {
                // Each assistant gets the control's configuration for it and the device's
                // microphone channel count.
                var result = session.Configure(m_control.GetPpDllClientConfig(session.Assistant, (int)_deviceConfiguration.ChannelsCount));
                if (result != eAudioErrorCodes.AUDIO_SUCCESS)
                {
                    // The first failure stops the loop and is returned; sessions after it are left
                    // unconfigured.
                    return result;
                }
            }

            return eAudioErrorCodes.AUDIO_SUCCESS;
        }

        public void RemoveSessionsOwnedByTheUser(uint _sid)
        {
            lock (m_lock)
            {
                // ToList takes a snapshot, because RemoveSession changes the list during the loop.
                foreach (var session in m_sessions.Where(session => session.SessionId == _sid).ToList())
                {
                    AudioServiceLogger.Instance.LogInfoMessage($"User of session {_sid} logged off, removing the stream of {session.Assistant.Acronym}.", ServiceLogComponentsMask.AudioService);
                    RemoveSession(session);
                }
            }
        }

        public void RemoveUnsubcribedSessions()
        {
            lock (m_lock)
            {
                // Only assistants the configuration lists as registered keep their sessions.
                var registered = m_control.GetWovConfiguration().GetRegisteredAssistants(true).Select(config => config.Assistant.Id).ToList();
                foreach (var session in m_sessions.Where(session => !registered.Contains(session.Assistant.Id)).ToList())
                {
                    // The client is told why before RemoveSession disposes its event.
                    session.SetEvent(eAudioErrorCodes.AUDIO_ERROR_ASSISTANT_NOT_SUBSCRIBED);
                    RemoveSession(session);
                }
            }
        }

        public void ConfigurePpDllClients(KsStatus _deviceConfiguration)
        {
            lock (m_lock)
            {
                // The configuring result is discarded here.
                ConfigurePpDllClients(m_sessions, _deviceConfiguration);
            }
        }

        public void RemoveSession(IWovSession _session)
        {
            lock (m_lock)
            {
                // A session not in the list is not disposed again, so a repeated removal does
                // nothing.
                if (!m_sessions.Remove(_session))
                {
                    return;
                }

                _session.Dispose();
                AudioServiceLogger.Instance.LogInfoMessage($"WoV session removed: {_session.Assistant.Acronym}, pid: {_session.Pid}.", ServiceLogComponentsMask.AudioService);
                // The driver stream closes with the last session in the list, active or not.
                if (!m_sessions.Any())
                {
                    CloseDriverStream();
                }
            }
        }

        public IWovConfiguration GetWovConfiguration()
        {
            // A copy, so the caller's changes reach the control only through
            // UpdateWovConfiguration.
            return m_control.GetWovConfiguration().Copy();
        }

        /// <summary>
        /// Puts the configuration in use and stores it.
        /// </summary>
        public void UpdateWovConfiguration(IWovConfiguration _configuration)
        {
            // The control takes the configuration before it is stored, so a failed Serialize
            // leaves it in use and only logs the error.
            m_control.UpdateWovConfiguration(_configuration);
            try
            {
                _configuration.Serialize();
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Failed to store the WoV configuration:\n{e}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }
        }

        public void HandleHwkwsLanguagePriority()
        {
            m_control.HandleHwkwsLanguagePriority();
        }

        public void SignalError(eAudioErrorCodes _errorCode)
        {
            lock (m_lock)
            {
                m_sessions.ForEach(session => session.SetEvent(_errorCode));
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                Unsubscribe();
                // A copy of the list is walked because RemoveSession removes from it; the last
                // removal closes the driver stream.
                m_sessions.ToList().ForEach(RemoveSession);
            }
        }

        private IWovSession GetSession(uint _pid)
        {
            lock (m_lock)
            {
                return m_sessions.FirstOrDefault(session => session.Pid == _pid);
            }
        }

        private eAudioErrorCodes OpenDriverStream(IWovSession _session, KsStatus _deviceConfiguration)
        {
            // The reader's stream carries microphone and reference channels together, e.g. 4 plus
            // 2 give 6; speech mode comes from the session that opens it.
            var result = m_reader.CreateStream(_deviceConfiguration.ChannelsCount + _deviceConfiguration.RefChannelsCount, _session.SpeechMode, _deviceConfiguration.IsPreprocessingEnabled);
            if (result != eAudioErrorCodes.AUDIO_SUCCESS)
            {
                return result;
            }

            bool usesPpDll;
            // The KS stream is requested for this service's own process id, not the client's pid.
            m_control.CreateKsStream((uint)Process.GetCurrentProcess().Id, _deviceConfiguration, _session.SpeechMode, _deviceConfiguration.IsPreprocessingEnabled, out usesPpDll);
            // The reader is started only after the KS stream is created, and its result is the
            // result of CreateStream.
            return m_reader.Start();
        }

        private void CloseDriverStream()
        {
            try
            {
                // Errors while closing are logged and not thrown, so RemoveSession and Dispose
                // still finish.
                m_reader?.DestroyStream();
                // The KS stream is stopped only while the control reports WoV as armed.
                if (m_control != null && m_control.IsWovArmed)
                {
                    m_control.StopKsStream();
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Failed to close the WoV stream:\n{e}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }
        }

        private void OnKpDetection(object _sender, DetectionEventArgs _detection)
        {
            lock (m_lock)
            {
                // A driver that does not name the assistant is understood through the key phrase's
                // model index.
                Guid assistantId = _detection.VoiceAssistantId != Guid.Empty
                    ? _detection.VoiceAssistantId
                    : m_control.GetWovConfiguration().GetPersonalAssistant(_detection.DetectionData.KpId)?.Id ?? Guid.Empty;
                // Only an active session of the resolved assistant takes the detection; with none,
                // the detection is logged and dropped.
                var session = m_sessions.FirstOrDefault(s => s.IsActive && s.Assistant.Id.Equals(assistantId));
                if (session == null)
                {
                    AudioServiceLogger.Instance.LogWarningMessage($"Detection for assistant {assistantId} without a stream.", ServiceLogComponentsMask.AudioService);
                    return;
                }

                // Runs under the manager lock, so the session takes its own lock inside it and
                // signals its client before the manager lock is released.
                session.HandleDetection(_detection.DetectionData, _detection.BufferMetadata);
            }
        }

        /// <summary>
        /// The reader drops its data subscribers when the stream stops, so they subscribe again
        /// each time it starts.
        /// </summary>
        private void OnStreamingStarted(object _sender, EventArgs _e)
        {
            // Removing before adding keeps a restart from subscribing OnDataReady twice.
            m_reader.OnPreprocessingDataReady -= OnDataReady;
            m_reader.OnPreprocessingDataReady += OnDataReady;
        }

        private void OnDataReady(object _sender, BufferMetadata _bufferMetadata)
        {
            lock (m_lock)
            {
                // Every session gets each buffer; sessions that have not been started ignore it in
                // ProcessData.
                m_sessions.ForEach(session => session.ProcessData(_bufferMetadata));
            }
        }

        private void OnError(object _sender, eAudioErrorCodes _errorCode)
        {
            SignalError(_errorCode);
        }

        private void Unsubscribe()
        {
            if (m_reader != null)
            {
                m_reader.OnKpDetectionEvent -= OnKpDetection;
                m_reader.StreamingStarted -= OnStreamingStarted;
                // Also drops the data subscription taken in OnStreamingStarted, so no buffers
                // reach a disposed manager's sessions.
                m_reader.OnPreprocessingDataReady -= OnDataReady;
                m_reader.OnErrorEvent -= OnError;
            }
        }
    }
}
