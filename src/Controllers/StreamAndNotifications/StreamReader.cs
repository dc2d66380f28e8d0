/*
 * Abstract base for stream readers that tracks whether a stream exists and routes lifecycle calls
 * to hooks in the derived class. CreateStream, DestroyStream and OpenStream check IsCreated before
 * calling CreateMethod, DestroyMethod and OpenStreamMethod, so each hook runs only in the matching
 * state, and disposal destroys a created stream. The remaining abstract members are passed to
 * derived classes as they are.
 */
using MiteRia.WovNotification;
namespace MiteRia.Controllers.StreamAndNotifications
{
    using DataTypes;
    using DataTypes.StreamingSession;
    using Logger;
    using OedNotifications;
    using System;
    using System.Diagnostics;

    public abstract class StreamReader
        : IStreamReader, IDisposable
    {
        #region Private properties
        private readonly string m_readerName;
        #endregion

        #region Private properties - disposing
        private bool m_disposed;
        #endregion

        #region Abstract method template
        protected abstract bool CreateMethod(
            uint _channelsCount, eIntcSpeechMode _speechMode);
        protected abstract void DestroyMethod();
        protected abstract bool OpenStreamMethod();
        #endregion

        #region Abstract methods
        public abstract bool GetBufferMetadata(out BufferMetadata _bufferMetadata);
        public abstract bool GetDetectionData(out DetectionData _detectionData);
        public abstract void Start();
        public abstract void Stop();
        public abstract bool Read(SpeechPositionNotification _positionNotification);
        public abstract bool SetDetectionData(KeyPhraseDetectionNotification _kpdNotification);
        #endregion

        #region Public properties
        /// <summary>
        /// True only between a successful CreateMethod and the next DestroyStream; it is the only
        /// guard for the lifecycle hooks.
        /// </summary>
        public bool IsCreated
        {
            get;
            private set;
        }
        #endregion

        #region Public methods
        public StreamReader(string _readerName = "StreamReader")
        {
            m_readerName = _readerName;
        }

        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    // Goes through DestroyStream so DestroyMethod runs only if a stream was
                    // created; Dispose(false) only marks the object disposed.
                    DestroyStream();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool CreateStream(uint _channelsCount, eIntcSpeechMode _speechMode)
        {
            // When a stream already exists, CreateMethod is not called again and the result is
            // true, ignoring the new channel count and speech mode.
            if (!IsCreated)
            {
                if (CreateMethod(_channelsCount, _speechMode))
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        m_readerName + ": Stream successfuly created.",
                        ServiceLogComponentsMask.AudioService);

                    IsCreated = true;
                }
                else
                {
                    AudioServiceLogger.Instance.LogMessage(
                        m_readerName + ": Failed to create stream.",
                        EventLogEntryType.Error,
                        ServiceLogComponentsMask.AudioService);

                    IsCreated = false;
                }
            }

            return IsCreated;
        }

        public void DestroyStream()
        {
            if (IsCreated)
            {
                // IsCreated is cleared only after DestroyMethod returns; if the hook throws, the
                // flag stays true.
                DestroyMethod();
                IsCreated = false;
            }
        }

        public bool OpenStream()
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                m_readerName + ": Opening stream.",
                ServiceLogComponentsMask.AudioService);

            bool bRetValue = false;

            // Opening before creation is logged and returns false without calling the hook.
            if (!IsCreated)
            {
                AudioServiceLogger.Instance.LogMessage(
                    m_readerName + ": Stream not created.",
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
            }
            else
            {
                bRetValue = OpenStreamMethod();
            }

            return bRetValue;
        }

        #endregion
    }
}
