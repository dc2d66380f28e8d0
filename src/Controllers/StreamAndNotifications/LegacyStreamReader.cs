/*
 * Implements the stream reader by forwarding each operation to the listener control, passing the
 * current process id with every call so the listener can tell callers apart. The base class drives
 * creation, opening and teardown through CreateMethod, OpenStreamMethod and DestroyMethod, while
 * Start, Stop, Read and the metadata getters call straight through. Detection data is gated by a
 * flag: SetDetectionData raises it, GetDetectionData queries the listener only while it is raised,
 * and DestroyMethod lowers it.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;
using MiteRia.OedNotifications;
using MiteRia.Logger;
using System;
using System.Diagnostics;
using MiteRia.WovNotification;

namespace MiteRia.Controllers.StreamAndNotifications
{
    public class LegacyStreamReader
        : StreamReader
    {
        #region Private properties

        private readonly IIntelListenerControl m_listener;
        private readonly uint m_processId;

        /// <summary>
        /// Read logs a warning when the listener's duration estimate exceeds this percentage; for
        /// example 62.5 warns and 50.0 does not.
        /// </summary>
        private const double PerformanceWarningLevel = 50.0;
        /// <summary>
        /// Raised by SetDetectionData and cleared only by DestroyMethod, so detection data stays
        /// readable across several GetDetectionData calls until the stream is destroyed.
        /// </summary>
        private bool m_keyPhraseDetected = false;
        #endregion

        #region Public methods

        public LegacyStreamReader(IIntelListenerControl _listener)
            : base("LegacyStreamReader")
        {
            m_listener = _listener;
            // Read once here; every listener call in this class passes this id.
            m_processId = Convert.ToUInt32(Process.GetCurrentProcess().Id);
        }

        public override bool GetBufferMetadata(
            out BufferMetadata _bufferMetadata)
        {
            // Exceptions from the listener are not caught here, unlike in Read and the
            // stream-creation methods; when the call returns, the result is true.
            m_listener.LGetBufferMetadata(m_processId, out _bufferMetadata);
            return true;
        }

        public override bool GetDetectionData(
            out DetectionData _detectionData)
        {
            // Before any key phrase notification the listener is not queried, the out value is the
            // default struct and the result is false.
            if (m_keyPhraseDetected)
            {
                m_listener.LGetDetectionData(m_processId, out _detectionData);
            }
            else
            {
                _detectionData = default(DetectionData);
            }

            return m_keyPhraseDetected;
        }

        public override void Start()
        {
            m_listener.LStart(m_processId);
        }

        public override void Stop()
        {
            m_listener.LStop(m_processId);
        }

        public override bool Read(SpeechPositionNotification _positionNotification)
        {
            try
            {
                // The position notification argument is not used; only the returned percentage is
                // examined.
                m_listener.LRead(m_processId, out double durationEstimatePercentage);

                if (durationEstimatePercentage > PerformanceWarningLevel)
                {
                    AudioServiceLogger.Instance.LogWarningMessage(
                        string.Format(
                            "Streaming performance is dangerously high: {0}",
                            durationEstimatePercentage),
                        ServiceLogComponentsMask.AudioService);
                }

                return true;
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogMessage(
                    $"Failed to read stream data.\n{ex}",
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);

                return false;
            }
        }

        public override bool SetDetectionData(KeyPhraseDetectionNotification _kpdNotification)
        {
            // The notification argument is ignored; the value of the assignment makes this return
            // true every time.
            return m_keyPhraseDetected = true;
        }
        #endregion

        #region Protected methods
        protected override bool CreateMethod(uint _channelsCount, eIntcSpeechMode _speechMode)
        {
            try
            {
                // A failure is logged and reported as false, so CreateStream in the base class
                // leaves IsCreated false.
                m_listener.LCreateStream(m_processId, String.Empty, String.Empty, _channelsCount, _speechMode, false);
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogMessage(
                    $"Failed to create listener stream.\n{ex}",
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                return false;
            }

            return true;
        }

        protected override void DestroyMethod()
        {
            m_listener.LDestroyStream(m_processId);
            // Cleared after the listener stream is destroyed so a recreated stream starts without
            // stale detection data.
            m_keyPhraseDetected = false;
        }

        protected override bool OpenStreamMethod()
        {
            try
            {
                m_listener.LOpenStream(m_processId);
                return true;
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogMessage(
                    $"Failed to open stream.\n{ex}",
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                return false;
            }
        }
        #endregion

    }
}
