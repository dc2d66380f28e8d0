/*
 * Decides, per client, which incoming noise-level reports are queued for delivery. A report is
 * queued once as the initial notification, or as a periodic notification; failing both, it is
 * turned into a threshold-crossing report built around the configured threshold nearest to the
 * reported one. The last notified threshold is kept between calls, so later crossings are measured
 * from it and crossing the same threshold again queues nothing.
 */
using MiteRia.Feature.ClientLayer.ClientManager;
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.Configuration;

namespace MiteRia.NoiseLevelDetector.ClientManager
{
    public class NLDClient : ClientTemplate<ulong, NLDConfig, NLDClientReportEx>, INLDClient
    {
        private const short ThresholdNotAssigned = -1;
        /// <summary>
        /// Threshold, in mBA, of the last queued crossing report; starts at 0 and is where the next
        /// search in FindClosestCrossedThreshold begins.
        /// </summary>
        private ushort m_lastNotifiedValue_mBA;
        /// <summary>
        /// Set once the initial notification is queued and never cleared in this class, so the
        /// first branch fires at most once per instance.
        /// </summary>
        private bool m_initalNotificationReported;

        public NLDClient(ulong _id, IDetectionConfig<NLDConfig> _config) : base(_id, _config, ServiceLogComponentsMask.NLD) { }

        /// <summary>
        /// Returns true when something was queued. Branches are tried in order, so a report that
        /// matches neither mask branch, including a second NOTIFY_INITIAL one, is always checked
        /// for a threshold crossing.
        /// </summary>
        protected override bool HandleNotificationImpl(NLDClientReportEx _report, NLDConfig _config)
        {
            var notificationHandled = false;

            // Handles [initial notification with initial NOTIFY_INITIAL mask] and [Noise Level Changes with NOTIFY_INITIAL mask]
            if(!m_initalNotificationReported && _config.NotificationMask.HasFlag(NLDNotificationMask.NOTIFY_INITIAL) && _report.Report.notificationMask.HasFlag(NLDNotificationMask.NOTIFY_INITIAL)) 
            {
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("[{0}] Reporting initial noise level notification.", m_ID), m_mask);
                m_reportQueue.Enqueue(_report);
                notificationHandled = true;
                m_initalNotificationReported = true; // make sure NOTIFY_INITIAL notification is reported just one time.
            }
            else if (_config.NotificationMask.HasFlag(NLDNotificationMask.NOTIFY_WITH_INTERVAL_MASK) && _report.Report.notificationMask.HasFlag(NLDNotificationMask.NOTIFY_WITH_INTERVAL_MASK))
            {
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("[{0}] Reporting periodic noise level notification.", m_ID), m_mask);
                m_reportQueue.Enqueue(_report);
                notificationHandled = true;
            }
            // Handle threshold crosses
            else {
                var closestThreshold = FindClosestCrossedThreshold(_report, _config, m_lastNotifiedValue_mBA);
                if (closestThreshold != null)
                {
                    // Pending reports are dropped so the queue holds only this crossing; the new
                    // report carries the chosen threshold and the crossing mask in place of the
                    // incoming mask.
                    m_reportQueue.Clear();
                    m_reportQueue.Enqueue(new NLDClientReportEx
                    {
                        Report = new NLDClientReport
                        {
                            detectedNoiseThreshold = closestThreshold.Value,
                            currentNoiseLevel_mBA = _report.Report.currentNoiseLevel_mBA,
                            notificationMask = NLDNotificationMask.NOTIFY_THRESHOLD_CROSSING_MASK
                        },
                        IsRising = _report.IsRising
                    });

                    // The next search starts from this threshold, so the same crossing is not
                    // queued twice.
                    m_lastNotifiedValue_mBA = closestThreshold.Value.threshold_mBA;
                    notificationHandled = true;
                }
            }
            return notificationHandled;
        }

        /// <summary>
        /// Returns the first threshold equal to the reported one at once. Otherwise, when rising,
        /// it returns the highest threshold strictly between the last notified value and the
        /// reported one, and when falling, the lowest one strictly between them. Example, rising:
        /// last 0, reported 70, thresholds 50, 60, 80; 50 then 60 replace the start, 80 is too
        /// high, and the result is 60.
        /// </summary>
        private NoiseLevelDetectorThreshold? FindClosestCrossedThreshold(NLDClientReportEx _reported, NLDConfig _config, ushort _lastReportedThreshold_mBA)
        {
            NoiseLevelDetectorThreshold bestMatch = new NoiseLevelDetectorThreshold { threshold_mBA = _lastReportedThreshold_mBA };

            foreach (NoiseLevelDetectorThreshold threshold in _config.Thresholds)
            {
                if (_reported.Report.detectedNoiseThreshold.threshold_mBA == threshold.threshold_mBA)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(string.Format("[{0}] Exact threshold match found: {1} mBA.", m_ID, threshold.threshold_mBA), m_mask);
                    return threshold;
                }

                if (_reported.IsRising)
                {
                    if (threshold.threshold_mBA > bestMatch.threshold_mBA && 
                        threshold.threshold_mBA < _reported.Report.detectedNoiseThreshold.threshold_mBA && 
                        bestMatch.threshold_mBA < _reported.Report.detectedNoiseThreshold.threshold_mBA)
                    {
                        AudioServiceLogger.Instance.LogInfoMessage(string.Format("[{0}] New closest rising threshold found: {1} mBA.", m_ID, threshold.threshold_mBA), m_mask);
                        bestMatch = threshold;
                    }
                }
                else
                {
                    if (threshold.threshold_mBA < bestMatch.threshold_mBA && 
                        threshold.threshold_mBA > _reported.Report.detectedNoiseThreshold.threshold_mBA && 
                        bestMatch.threshold_mBA > _reported.Report.detectedNoiseThreshold.threshold_mBA)
                    {
                        AudioServiceLogger.Instance.LogInfoMessage(string.Format("[{0}] New closest falling threshold found: {1} mBA.", m_ID, threshold.threshold_mBA), m_mask);
                        bestMatch = threshold;
                    }
                }
            }

            // An unchanged start value means no threshold lay between, so null is returned.
            return (bestMatch.threshold_mBA == _lastReportedThreshold_mBA) ? null : (NoiseLevelDetectorThreshold?)bestMatch;
        }
    }
}
