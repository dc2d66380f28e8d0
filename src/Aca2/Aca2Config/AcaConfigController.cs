/*
 * Tracks the scene and event GUIDs requested by each client, keyed by a ulong id, and rebuilds a
 * merged, duplicate-free global configuration after every change. Added merges into a client's
 * existing entry, Removed drops the whole entry, and HasConfigChanged compares the merged lists
 * with a snapshot and then refreshes it, so each change is reported once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.Logger;

namespace MiteRia.Aca2.Aca2Config
{
    /// <summary>
    /// Handles Aca2 configurations (by clients).
    /// </summary>
    public class AcaConfigController : IAcaConfigController
    {
        public AcaConfigController()
        {
            m_config = new AcaConfigStruct
            {
                AcaEventList = new List<Guid>(),
                AcaSceneList = new List<Guid>()
            };
            m_lastKnownConfig = new AcaConfigStruct
            {
                AcaEventList = new List<Guid>(),
                AcaSceneList = new List<Guid>()
            };
        }

        /// <summary>
        /// A repeated id merges rather than replaces: existing scenes {A, B} plus new {B, C} become
        /// {A, B, C}, since Union keeps the first list's order and appends only items not yet seen.
        /// </summary>
        public void Added(ulong _id, AcaConfigStruct _config)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"[{_id}] Entry, config: {_config}.", m_mask);
            
            if (m_clientConfigs.ContainsKey(_id))
            {
                var previousConfig = m_clientConfigs[_id];
                previousConfig.AcaSceneList = previousConfig.AcaSceneList.Union(_config.AcaSceneList).ToList();
                previousConfig.AcaEventList = previousConfig.AcaEventList.Union(_config.AcaEventList).ToList();
                // The merged value is written back so the update holds even if the entry is stored
                // by value.
                m_clientConfigs[_id] = previousConfig;
            }
            else
            {
                m_clientConfigs[_id] = _config;
            }

            UpdateGlobalConfig();

            AudioServiceLogger.Instance.LogInfoMessage($"[{_id}] Exit.", m_mask);
        }

        /// <summary>
        /// The whole entry for the client is removed, not only the items in _config; an unknown id
        /// changes nothing and skips the rebuild.
        /// </summary>
        public void Removed(ulong _id, AcaConfigStruct _config)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"[{_id}] Entry, config: ", m_mask);
            
            if (m_clientConfigs.ContainsKey(_id))
            {
                m_clientConfigs.Remove(_id);
                UpdateGlobalConfig();
            }

            AudioServiceLogger.Instance.LogInfoMessage($"[{_id}] Exit.", m_mask);
        }

        public bool HasConfigChanged()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", m_mask);

            // SequenceEqual is order-sensitive, so the same GUIDs in a different order count as a
            // change.
            var hasConfigChanged = !m_lastKnownConfig.AcaSceneList.SequenceEqual(m_config.AcaSceneList) ||
                                   !m_lastKnownConfig.AcaEventList.SequenceEqual(m_config.AcaEventList);

            if (hasConfigChanged)
            {
                // New list copies keep the snapshot separate from m_config. After this, a second
                // call with no change in between returns false.
                m_lastKnownConfig = new AcaConfigStruct
                {
                    AcaSceneList = new List<Guid>(m_config.AcaSceneList),
                    AcaEventList = new List<Guid>(m_config.AcaEventList)
                };
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Exit, hasChanged: {hasConfigChanged}.", m_mask);

            return hasConfigChanged;
        }

        public AcaConfigStruct GetConfig()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", m_mask);
            var config = m_config;
            AudioServiceLogger.Instance.LogInfoMessage($"Exit, config: {config}.", m_mask);
            return config;
        }

        private void UpdateGlobalConfig()
        {
            // All clients' lists are flattened and duplicates removed: clients holding {A, B} and
            // {B, C} give {A, B, C}. With no clients left, both lists become empty.
            m_config.AcaSceneList = m_clientConfigs.Values.SelectMany(config => config.AcaSceneList).Distinct().ToList();
            m_config.AcaEventList = m_clientConfigs.Values.SelectMany(config => config.AcaEventList).Distinct().ToList();
        }

        private readonly Dictionary<ulong, AcaConfigStruct> m_clientConfigs = new Dictionary<ulong, AcaConfigStruct>();
        private AcaConfigStruct m_lastKnownConfig;
        private AcaConfigStruct m_config;
        private const ServiceLogComponentsMask m_mask = ServiceLogComponentsMask.Aca;
    }
}
