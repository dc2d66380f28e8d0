/*
 * Holds a list of noise thresholds and a notification bit mask, and ties the threshold-crossing
 * bit to the list. AddThreshold sets that bit when the list gains its first entry, RemoveThreshold
 * clears it when the list empties, and ClearNotificationMask never leaves it cleared while
 * thresholds remain. Other bits are only ORed in or cleared. Equality and hashing depend on the
 * mask and on the thresholds in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MiteRia.NoiseLevelDetector.Configuration
{
    public class NLDConfig
    {
        #region properties 

        /// <summary>
        /// The list is public with a private setter; entries added straight to it skip the
        /// duplicate check and the mask upkeep in AddThreshold.
        /// </summary>
        public List<NoiseLevelDetectorThreshold> Thresholds { get; private set; }
        public NLDNotificationMask NotificationMask { get; private set; }

        #endregion

        public NLDConfig()
        {
            Thresholds = new List<NoiseLevelDetectorThreshold>();
            NotificationMask = NLDNotificationMask.None;
        }

        public NLDConfig(List<NoiseLevelDetectorThreshold> _thresholds, NLDNotificationMask _notificationMask)
        {
            // Copies the given list, so the new config does not share it; a null list gives an
            // empty one.
            Thresholds = new List<NoiseLevelDetectorThreshold>(_thresholds ?? Enumerable.Empty<NoiseLevelDetectorThreshold>());
            NotificationMask = _notificationMask;
        }

        public NLDConfig(NLDConfig _config) : this(_config.Thresholds, _config.NotificationMask) { }

        #region public methods

        public void AddThreshold(NoiseLevelDetectorThreshold _threshold)
        {
            // Contains uses the threshold type's equality, so an equal entry is ignored and the
            // mask is left as it was.
            if (!Thresholds.Contains(_threshold))
            {
                Thresholds.Add(_threshold);

                if (Thresholds.Count == 1)
                {
                    SetNotificationMask(NLDNotificationMask.NOTIFY_THRESHOLD_CROSSING_MASK);
                }
            }
        }

        public void RemoveThreshold(NoiseLevelDetectorThreshold _threshold)
        {
            Thresholds.Remove(_threshold);

            if (!Thresholds.Any())
            {
                ClearNotificationMask(NLDNotificationMask.NOTIFY_THRESHOLD_CROSSING_MASK);
            }
        }

        public void SetNotificationMask(NLDNotificationMask _mask)
        {
            NotificationMask |= _mask;
        }

        public void ClearNotificationMask(NLDNotificationMask _mask)
        {
            // Example: mask INITIAL|CROSSING with one threshold; clearing CROSSING leaves INITIAL,
            // then the next step adds CROSSING back.
            NotificationMask &= ~_mask;

            if (Thresholds.Any())
            {
                NotificationMask |= NLDNotificationMask.NOTIFY_THRESHOLD_CROSSING_MASK;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("NLDConfig: ");
            sb.Append(string.Format("NotificationMask={0}, ", NotificationMask));
            sb.Append("Thresholds=[");

            if (Thresholds != null && Thresholds.Any())
            {
                sb.Append(string.Join(", ", Thresholds.Select(t => t.ToString())));
            }
            else {
                sb.Append("None");
            }

            sb.Append("]");

            return sb.ToString();
        }

        /// <summary>
        /// Order-sensitive: the same thresholds in another order are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            NLDConfig other = obj as NLDConfig;
            return other != null &&
                   NotificationMask == other.NotificationMask &&
                   Thresholds.SequenceEqual(other.Thresholds);
        }

        /// <summary>
        /// Combines the same fields, in list order, as Equals does, so equal configs hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + NotificationMask.GetHashCode();
                if (Thresholds != null)
                {
                    foreach (var threshold in Thresholds)
                    {
                        hash = hash * 31 + threshold.GetHashCode();
                    }
                }
                return hash;
            }
        }

        #endregion
    }
}
