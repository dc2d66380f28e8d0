/*
 * Collects ASR results in a thread-safe queue and hands them one at a time to a blocking reader.
 * AsrReport runs as the ASR callback: it enqueues a report and signals an auto-reset event.
 * GetTranscription waits on that event, dequeues one report and stamps it with the last speaker
 * recognized through SidReport. CancelGetTranscription signals the same event, so a waiting reader
 * wakes and returns false when the queue is empty. The queue lock makes the dequeue and the
 * emptiness check one step with respect to concurrent enqueues.
 */
using MiteRia.Asr;
using MiteRia.Logger;
using MiteRia.Sid;
using static MiteRia.Sid.SidTypes;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;

namespace MiteRia.MeetingTranscription
{
    public class MtComposer : IMtComposer, IDisposable
    {
        private ConcurrentQueue<Calrino_MT_Report> m_reportQueue;
        private object m_queueLock;
        private EventWaitHandle m_reportEvent;
        /// <summary>
        /// Latest speaker recognized by SidReport, or Guid.Empty until the first recognition; an
        /// unrecognized result leaves it unchanged.
        /// </summary>
        private Guid m_enrolledSid;
        private bool m_disposed;

        public MtComposer()
        {
            m_reportQueue = new ConcurrentQueue<Calrino_MT_Report>();
            m_reportEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            m_queueLock = new object();
        }

        #region IDisposable
        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    m_reportEvent.Dispose();
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion IDisposable

        #region IMtComposer
        public void AsrReport(IntPtr _utterance, uint _speakerId, ulong _firstFrameId, ulong _lastFrameId)
        {
            // Frame ids are narrowed to uint, so values above uint.MaxValue wrap. The utterance is
            // copied from the native ANSI string into a managed string, and a zero pointer gives a
            // null Transcription.
            var result = new Calrino_MT_Report
            {
                Transcription = Marshal.PtrToStringAnsi(_utterance),
                SpeakerID = _speakerId,
                TranscriptionStart10ms = (uint)_firstFrameId,
                TranscriptionEnd10ms = (uint)_lastFrameId,
            };

            lock (m_queueLock)
            {
                m_reportQueue.Enqueue(result);
            }
            // The auto-reset event does not count Sets; GetTranscription sets it again while reports
            // remain queued, so several reports queued before a wait are consumed one per wait.
            m_reportEvent.Set();

            AudioServiceLogger.Instance.LogInfoMessage($"Report with received Asr result only: {result}", ServiceLogComponentsMask.AudioService);
        }

        public void SidReport(SidResult _sidResult)
        {
            if (_sidResult.SpeakerRecognized)
            {
                m_enrolledSid = _sidResult.RecognizedSpeakerId;
                AudioServiceLogger.Instance.LogInfoMessage($"Recognized speaker id: {m_enrolledSid}.", ServiceLogComponentsMask.AudioService);
            }
            else
            {
                AudioServiceLogger.Instance.LogWarningMessage($"Speaker id not recognized", ServiceLogComponentsMask.AudioService);
            }
        }

        public bool GetTranscription(ref Calrino_MT_Report _report)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);
            // Blocks with no timeout until a report is queued or CancelGetTranscription signals.
            m_reportEvent.WaitOne();
            var success = false;
            Calrino_MT_Report report = new Calrino_MT_Report();
            lock (m_queueLock)
            {
                success = m_reportQueue.TryDequeue(out report);
                if (!m_reportQueue.IsEmpty) m_reportEvent.Set();
            }
            // A cancel with an empty queue ends here with false and leaves _report unchanged. A
            // cancel while reports are queued still yields the first report with true.
            if (success)
            {
                // The id is stamped at dequeue time, so it is whichever speaker SID recognized
                // last, not necessarily the one current when this utterance was reported.
                report.EnrolledSpeakerID = m_enrolledSid;
                _report = report;
                AudioServiceLogger.Instance.LogInfoMessage($"Meeting transcription report prepared: {report}.", ServiceLogComponentsMask.AudioService);
            }
            else
            {
                AudioServiceLogger.Instance.LogErrorMessage("Failed to prepare MT report.", ServiceLogComponentsMask.AudioService);
            }
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: {success}.", ServiceLogComponentsMask.AudioService);

            return success;
        }

        public void CancelGetTranscription()
        {
            // If no reader is waiting, the signal stays set and the next GetTranscription returns
            // at once, with false if nothing is queued.
            m_reportEvent.Set();
        }
        #endregion IMtComposer
    }
}
