/*
 * Keeps a combined set of scene and event detector GUIDs that registrations add to and remove
 * from, and hands out copies of it. AcaConfigStruct carries the two lists with content-based
 * equality and readable text. AcaDetectionConfig owns one instance that starts with empty lists.
 * It merges with Union on register, subtracts with Except on unregister, and returns a copied
 * struct from GetConfig, so callers cannot change the stored lists.
 */
namespace MiteRia.Aca2.Aca2Config
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MiteRia.Feature.ClientLayer.Configuration;

    public struct AcaConfigStruct
    {
        public List<Guid> AcaSceneList;
        public List<Guid> AcaEventList;

        public AcaConfigStruct(AcaConfigStruct _config)
        {
            // Both lists are copied into new List instances, so the result shares no list with
            // _config; a null list in _config makes the List constructor throw.
            AcaSceneList = new List<Guid>(_config.AcaSceneList);
            AcaEventList = new List<Guid>(_config.AcaEventList);
        }

        public override string ToString()
        {
            string sceneString = AcaSceneList != null ? String.Join(", ", AcaSceneList) : "None";
            string eventString = AcaEventList != null ? String.Join(", ", AcaEventList) : "None";
            return "AcaConfigStruct [AcaSceneList: " + sceneString + ", AcaEventList: " + eventString + "]";
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            var struc = (AcaConfigStruct)obj;
            // Lists are compared element by element in order, so the same GUIDs in a different
            // order are not equal.
            return AcaSceneList.SequenceEqual(struc.AcaSceneList) && AcaEventList.SequenceEqual(struc.AcaEventList);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                return ((hash * 23) + (AcaSceneList != null ? AcaSceneList.GetHashCode() : 0)) * 23 + (AcaEventList != null ? AcaEventList.GetHashCode() : 0);
            }
        }
    }

    public class AcaDetectionConfig : IAcaDetectionConfig, IDetectionConfig<AcaConfigStruct>
    {
        /// <summary>
        /// Held as a struct field, so the field assignments in RegisterConfig and UnregisterConfig
        /// change the stored lists directly.
        /// </summary>
        private AcaConfigStruct m_config;

        public AcaDetectionConfig()
        {
            m_config = new AcaConfigStruct
            {
                AcaEventList = new List<Guid>(),
                AcaSceneList = new List<Guid>(),
            };
        }

        public AcaConfigStruct GetConfig()
        {
            return new AcaConfigStruct(m_config);
        }

        public void RegisterConfig(AcaConfigStruct _config)
        {
            // Union keeps the existing order, appends new GUIDs and drops duplicates: [A,B]
            // registered with [B,C] gives [A,B,C].
            m_config.AcaSceneList = m_config.AcaSceneList.Union(_config.AcaSceneList).ToList();
            m_config.AcaEventList = m_config.AcaEventList.Union(_config.AcaEventList).ToList();
        }

        public void UnregisterConfig(AcaConfigStruct _config)
        {
            // Except removes every listed GUID and also drops duplicates left behind;
            // unregistering a GUID that two callers registered removes it for both.
            m_config.AcaSceneList = m_config.AcaSceneList.Except(_config.AcaSceneList).ToList();
            m_config.AcaEventList = m_config.AcaEventList.Except(_config.AcaEventList).ToList();
        }
    }
}
