using System;
using System.Collections.Generic;
using System.Threading;
using MiteRia.Logger;
using static MiteRia.DetectionVerification.DvdTypes;

namespace MiteRia.Detector.DetectorClient
{
    /// <summary>
    /// Keeps the results of the detectors one client registered for, until the client waits for
    /// them; statuses still needing more data are not results and are dropped.
    /// </summary>
    public class DetectorsClientStatusReporter : IDetectorsClientStatusReporter
    {
        private readonly object m_lock = new object();
        private readonly HashSet<Guid> m_registeredDetectors = new HashSet<Guid>();
        private readonly Queue<Calrino_DV_Detector_Status> m_statuses = new Queue<Calrino_DV_Detector_Status>();
        private int m_waiting;
        private bool m_cancelled;

        public void Register(Guid _detectorId)
        {
            lock (m_lock)
            {
                m_registeredDetectors.Add(_detectorId);
            }
        }

        public void Unregister(Guid _detectorId)
        {
            lock (m_lock)
            {
                m_registeredDetectors.Remove(_detectorId);
            }
        }

        public void ReportStatus(Calrino_DV_Detector_Status _status)
        {
            lock (m_lock)
            {
                if (_status.DetectorStatus.StatusCode == DetEngineStatusCode.NEED_MORE_DATA || !m_registeredDetectors.Contains(_status.DetectorId))
                {
                    return;
                }

                AudioServiceLogger.Instance.LogVerboseMessage("New detector status: " + _status + ".", ServiceLogComponentsMask.Detector);
                m_statuses.Enqueue(_status);
                Monitor.PulseAll(m_lock);
            }
        }

        public CALRINO_DETECTORAPI_STATUS WaitForNotificationData(ref Guid _detectorId, ref Calrino_Detector_Engine_Status _detectorEngineStatus)
        {
            lock (m_lock)
            {
                m_waiting++;
                while (m_statuses.Count == 0 && !m_cancelled)
                {
                    Monitor.Wait(m_lock);
                }
                m_waiting--;

                if (m_cancelled)
                {
                    // The last waiter woken clears the cancellation, so a later wait blocks again.
                    m_cancelled = m_waiting > 0;
                    return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_CALLBACK_UNREGISTERED;
                }

                var status = m_statuses.Dequeue();
                _detectorId = status.DetectorId;
                _detectorEngineStatus = status.DetectorStatus;
                return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_REPORT;
            }
        }

        public CALRINO_DETECTORAPI_STATUS CancelWaitForNotificationData()
        {
            lock (m_lock)
            {
                // Ends the pending waits, or else the next one, so a cancel sent just before the
                // client waits again is not lost.
                m_cancelled = true;
                Monitor.PulseAll(m_lock);
            }

            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;
        }
    }
}
