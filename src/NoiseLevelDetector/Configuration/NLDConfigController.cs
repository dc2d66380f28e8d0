/*
 * Keeps each client's thresholds and mask next to an aggregate config that is the union over all
 * clients. Added merges a client's request into both. Removed takes the request out of the
 * client's entry and drops a threshold or mask bit from the aggregate only once no client holds
 * it. The two validate methods check a request against this state without changing any stored
 * config; they write one status per threshold and build the subset that may be applied. GetConfig
 * records a snapshot that HasConfigChanged compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.NLDSensorManagement;

namespace MiteRia.NoiseLevelDetector.Configuration
{
    public class NLDConfigController : INLDConfigController
    {
        #region fields 

        /// <summary>
        /// Aggregate over all clients; GetConfig returns this object itself.
        /// </summary>
        private readonly NLDConfig m_config;
        private readonly Dictionary<ulong, NLDConfig> m_clientConfigs;
        /// <summary>
        /// Snapshot taken at the last GetConfig. It starts empty, so before the first GetConfig any
        /// threshold or mask bit counts as a change.
        /// </summary>
        private NLDConfig m_lastConfig;

        #endregion

        #region ctor

        public NLDConfigController()
        {
            m_config = new NLDConfig();
            m_clientConfigs = new Dictionary<ulong, NLDConfig>();
            m_lastConfig = new NLDConfig();
        }

        #endregion

        #region INLDConfigController implementation

        /// <summary>
        /// Thresholds already in the aggregate are not added to it twice. The request's mask is
        /// ORed into both configs, so no bits are removed here.
        /// </summary>
        public void Added(ulong _id, NLDConfig _config)
        {
            AudioServiceLogger.Instance.LogInfoMessage(string.Format("Config added for client[{0}]: {1}.", _id, _config), ServiceLogComponentsMask.NLD);

            if (!m_clientConfigs.ContainsKey(_id))
            {
                m_clientConfigs[_id] = new NLDConfig();
            }

            foreach (var threshold in _config.Thresholds)
            {
                m_clientConfigs[_id].AddThreshold(threshold);

                if (!m_config.Thresholds.Contains(threshold))
                {
                    m_config.AddThreshold(threshold);
                }
            }

            m_config.SetNotificationMask(_config.NotificationMask);
            m_clientConfigs[_id].SetNotificationMask(_config.NotificationMask);
        }

        public NLDConfig GetConfig()
        {
            AudioServiceLogger.Instance.LogInfoMessage(string.Format("Current configuration: {0}.", m_config), ServiceLogComponentsMask.NLD);
            m_lastConfig = new NLDConfig(m_config);
            // Returns the live aggregate, not the snapshot, so later Added and Removed calls
            // change the object the caller holds.
            return m_config;
        }

        public bool HasConfigChanged()
        {
            // SequenceEqual compares in list order, so the same thresholds in another order count
            // as a change.
            var configChanged = !m_config.Thresholds.SequenceEqual(m_lastConfig.Thresholds)
                                || m_config.NotificationMask != m_lastConfig.NotificationMask;

            AudioServiceLogger.Instance.LogInfoMessage(string.Format("Configuration changed: {0}.", configChanged), ServiceLogComponentsMask.NLD);
            return configChanged;
        }

        /// <summary>
        /// An unknown client id is ignored.
        /// </summary>
        public void Removed(ulong _id, NLDConfig _config)
        {
            AudioServiceLogger.Instance.LogInfoMessage(string.Format("Config removed for client[{0}]: {1}.", _id, _config), ServiceLogComponentsMask.NLD);

            if (m_clientConfigs.ContainsKey(_id))
            {
                foreach (var threshold in _config.Thresholds)
                {
                    m_clientConfigs[_id].RemoveThreshold(threshold);

                    // Runs after this client's copy is removed, so it asks whether any client
                    // still holds the threshold.
                    if (!m_clientConfigs.Values.Any(config => config.Thresholds.Contains(threshold)))
                    {
                        m_config.RemoveThreshold(threshold);
                    }
                }

                m_clientConfigs[_id].ClearNotificationMask(_config.NotificationMask);

                // The removed bits are cleared from the aggregate only when no client shares any
                // of them. The aggregate's ClearNotificationMask still keeps the crossing bit
                // while thresholds remain.
                if (!m_clientConfigs.Values.Any(config => (config.NotificationMask & _config.NotificationMask) != 0))
                {
                    m_config.ClearNotificationMask(_config.NotificationMask);
                }

                // A client left with no thresholds is dropped. Then every enum bit that no
                // remaining client has is cleared from the aggregate.
                if (!m_clientConfigs[_id].Thresholds.Any())
                {
                    m_clientConfigs.Remove(_id);

                    foreach (NLDNotificationMask mask in Enum.GetValues(typeof(NLDNotificationMask)))
                    {
                        if (!m_clientConfigs.Values.Any(config => (config.NotificationMask & mask) != 0))
                        {
                            m_config.ClearNotificationMask(mask);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks which of a client's thresholds can be unregistered. A threshold gets
        /// THRESHOLD_NOT_FOUND if the client is unknown, does not hold it, or it repeats earlier in
        /// the request; otherwise it gets SUCCESS and joins _validConfig. Returns false only for a
        /// null or empty list, and then _results is left untouched; per-threshold failures still
        /// return true.
        /// </summary>
        public bool UnregisterValidateAndFilter(ulong _clientId, List<NoiseLevelDetectorThreshold> _thresholds, 
                                   ref NoiseLevelDetectorResultsList _results, out NLDConfig _validConfig)
        {
            AudioServiceLogger.Instance.LogInfoMessage(string.Format(" Entry, client[{0}] thresholds to validate: {1}.", _clientId, 
                                                                     _thresholds == null ? "null" : String.Join<NoiseLevelDetectorThreshold>(", ", _thresholds)), ServiceLogComponentsMask.NLD);

            var results = new List<NLDConfigureStatus>();
            _validConfig = new NLDConfig();
            var success = true;

            if (_thresholds == null || !_thresholds.Any())
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Invalid configuration."), ServiceLogComponentsMask.NLD);
                success = false;
            }
            else
            {
                foreach (var threshold in _thresholds)
                {
                    NLDConfig existingConfig;
                    if (!m_clientConfigs.TryGetValue(_clientId, out existingConfig) || !existingConfig.Thresholds.Contains(threshold)) 
                    {
                        results.Add(NLDConfigureStatus.THRESHOLD_NOT_FOUND);
                    }
                    else if (_validConfig.Thresholds.Contains(threshold))
                    {
                        results.Add(NLDConfigureStatus.THRESHOLD_NOT_FOUND);
                    }
                    else {
                        _validConfig.AddThreshold(threshold);
                        results.Add(NLDConfigureStatus.SUCCESS);
                    }
                }

                _results.resultsCount = (uint)results.Count();
                // List.CopyTo throws unless resultsList is non-null and at least as long as the
                // request.
                results.CopyTo(_results.resultsList, 0);
            }

            AudioServiceLogger.Instance.LogInfoMessage(
                " Exit, results: " + 
                (_results.resultsList != null ? string.Join(", ", _results.resultsList.Take((int)_results.resultsCount)) : "null") 
                + ","+ string.Format(" valid config: {0}.", _validConfig), ServiceLogComponentsMask.NLD);
            return success;
        }

        /// <summary>
        /// Checks which thresholds a client may register, writing one status per threshold in
        /// request order. The checks run in this order: already in the aggregate, capacity, repeat
        /// within the request, then overlap with the aggregate and with thresholds accepted earlier
        /// in this request.
        /// </summary>
        public bool ValidateAndFilter(ulong _clientId, List<NoiseLevelDetectorThreshold> _thresholds,
                                 ref NoiseLevelDetectorResultsList _results, out NLDConfig _validConfig)
        {
            AudioServiceLogger.Instance.LogInfoMessage(string.Format(" Entry, client[{0}] thresholds to validate: {1}.", _clientId,
                                                          _thresholds == null ? "null" : String.Join<NoiseLevelDetectorThreshold>(", ", _thresholds)), ServiceLogComponentsMask.NLD);

            var results = new List<NLDConfigureStatus>();
            _validConfig = new NLDConfig();
            var success = true;

            if (_thresholds == null || !_thresholds.Any())
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Invalid configuration."), ServiceLogComponentsMask.NLD);
                success = false;
            }
            else
            {
                foreach (var threshold in _thresholds)
                {
                    // A threshold that some client already registered is accepted for a new client
                    // without the capacity or collision checks, because it adds no entry to the
                    // aggregate. A repeat of it in one request gets SUCCESS again, while
                    // AddThreshold keeps a single copy.
                    if (m_config.Thresholds.Contains(threshold))
                    {
                        NLDConfig existingConfig;
                        if (m_clientConfigs.TryGetValue(_clientId, out existingConfig) && existingConfig.Thresholds.Contains(threshold))
                        {
                            results.Add(NLDConfigureStatus.THRESHOLD_ALREADY_REGISTERED);
                        }
                        else
                        {
                            results.Add(NLDConfigureStatus.SUCCESS);
                            _validConfig.AddThreshold(threshold);
                        }
                    }
                    else if (m_config.Thresholds.Count() + _validConfig.Thresholds.Count(t => !m_config.Thresholds.Contains(t)) >= 10)
                    {
                        // Reached when the aggregate plus the new thresholds accepted so far
                        // already total 10; accepted entries that the aggregate already has are
                        // not counted twice. Example: 8 in the aggregate and 2 new ones accepted
                        // gives 10, so a third new one is full. This check comes before the repeat
                        // check, so a repeat at capacity reports THRESHOLD_LIST_FULL.
                        results.Add(NLDConfigureStatus.THRESHOLD_LIST_FULL);
                    }
                    else if (_validConfig.Thresholds.Contains(threshold))
                    {
                        results.Add(NLDConfigureStatus.THRESHOLD_ALREADY_REGISTERED);
                    }
                    else if (!CheckThresholdCollision(m_config.Thresholds, threshold) ||
                             !CheckThresholdCollision(_validConfig.Thresholds, threshold))
                    {
                        // Overlap with either the aggregate or this request's accepted thresholds
                        // counts as a collision.
                        results.Add(NLDConfigureStatus.THRESHOLD_COLLISION);
                    }
                    else
                    {
                        _validConfig.AddThreshold(threshold);
                        results.Add(NLDConfigureStatus.SUCCESS);
                    }
                }

                _results.resultsCount = (uint)results.Count();
                results.CopyTo(_results.resultsList, 0);
            }

            AudioServiceLogger.Instance.LogInfoMessage(
                " Exit, results: " +
                (_results.resultsList != null ? string.Join(", ", _results.resultsList.Take((int)_results.resultsCount)) : "null")
                + "," + string.Format(" valid config: {0}.", _validConfig), ServiceLogComponentsMask.NLD);
            return success;
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Returns false on the first overlap. Each threshold spans threshold_mBA minus
        /// histeresis_mBA to threshold_mBA plus histeresis_mBA, held as int so the lower bound may
        /// go below zero. The comparisons are strict, so spans that only touch do not collide.
        /// Example: 600±50 gives 550 to 650 and 700±50 gives 650 to 750, so there is no collision;
        /// 690±50 gives 640 to 740, which overlaps.
        /// </summary>
        private bool CheckThresholdCollision(List<NoiseLevelDetectorThreshold> _currentThresholds, NoiseLevelDetectorThreshold _threshold)
        {
            foreach (var currentConfg in _currentThresholds)
            {
                int currentLowerThreshold = (currentConfg.threshold_mBA - currentConfg.histeresis_mBA);
                int currentUpperThreshold = (currentConfg.threshold_mBA + currentConfg.histeresis_mBA);

                int newLowerThreshold = (_threshold.threshold_mBA - _threshold.histeresis_mBA);
                int newUpperThreshold = (_threshold.threshold_mBA + _threshold.histeresis_mBA);

                // Check for any overlap
                if (newLowerThreshold < currentUpperThreshold && newUpperThreshold > currentLowerThreshold)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(string.Format(
                        "Collision detected: New Threshold [{0}, {1}] ", newLowerThreshold, newUpperThreshold) +
                        string.Format("overlaps with Current Threshold [{0}, {1}].", currentLowerThreshold, currentUpperThreshold), ServiceLogComponentsMask.NLD);
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
