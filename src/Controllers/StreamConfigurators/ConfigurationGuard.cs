/*
 * Detects unexpected changes to one stage's wake-on-voice configuration by hashing it on each run
 * and comparing the result with a stored pattern hash. ConfigurationMethod gets the current
 * configuration through the supplied delegate and hashes it for the stage. It then uses
 * HasConfigurationChanged against a stored copy to tell a structural change, which becomes the new
 * pattern, from a same-structure hash mismatch. A mismatch is either fixed by reloading the
 * configuration or, when debug asserts are enabled in the registry, written to a dump file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;
using MiteRia.DataTypes.DvTypes;
using MiteRia.DataTypes.FwHeaders;
using MiteRia.Logger;
using MiteRia.MultiPa;
using MiteRia.Misc;
using MiteRia.StorageControl;

namespace MiteRia.Controllers.StreamConfigurators
{
    /// <summary>
    /// Checks every time if configuration has not been corrupted.
    /// For efficiency it stores hash of configuration.
    /// For MultiPa configuration, it keep also copy of last configuration and checks if configuration structure has changed.
    /// If debug asserts are enabled based on appropriate registry, dumps corrupted configuration into file, otherwise tries to reload configuration.
    /// </summary>
    public class ConfigurationGuard : StreamConfigurator
    {
        private Func<IWovConfiguration> m_getWovConfiguration;
        private IAudioRegistryController m_registryController;
        private ConfigurationStage m_stage;
        private IStorageProvider m_storageProvider;
        private IWovConfiguration m_lastConfiguration;
        /// <summary>
        /// An empty m_hash means no pattern exists yet, so the next run takes the first-run branch
        /// and stores both the hash and m_lastConfiguration as the baseline.
        /// </summary>
        private string m_hash;

        public ConfigurationGuard(Func<IWovConfiguration> _getWovConfiguration, IAudioRegistryController _registryController, MutableStorageProvider _storageProvider, ConfigurationStage _stage)
            : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.WovConfigurationUpdate | ConfigurationPhase.PostStreamCreation)
        {
            m_getWovConfiguration = _getWovConfiguration;
            m_registryController = _registryController;
            m_storageProvider = _storageProvider;
            m_stage = _stage;

            m_hash = string.Empty;
            m_lastConfiguration = null;
            // The guard runs in both the WovConfigurationUpdate and PostStreamCreation phases.
            // Name joins the stage and a suffix: stage HighPower gives
            // HighPower_ConfigurationGuard, which also names the dump file.
            Name = string.Format("{0}_{1}", m_stage, "ConfigurationGuard");
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            IWovConfiguration config = m_getWovConfiguration.Invoke();
            string configHash = GetConfigurationHash(config);
            if (string.IsNullOrEmpty(m_hash))
            {
                AudioServiceLogger.Instance.LogInfoMessage(Name + ": first run. Using hash: " + configHash + " as pattern.", ServiceLogComponentsMask.AudioService);
                m_hash = configHash;
                m_lastConfiguration = config.Copy();
            }
            else if (HasConfigurationChanged(config))
            {
                AudioServiceLogger.Instance.LogInfoMessage(Name + ": configuration has changed, setting hash: " + configHash + " as new pattern.", ServiceLogComponentsMask.AudioService);
                m_hash = configHash;
                m_lastConfiguration = config.Copy();
            }
            else if (m_hash != configHash)
            {
                // Reached only when language and PA configurations match the stored copy but the
                // hash differs; this is the case handled as corruption.
                AudioServiceLogger.Instance.LogErrorMessage(Name + ": current configuration hash: " + configHash + " is different than pattern: " + m_hash + ".", ServiceLogComponentsMask.AudioService);
                if (!m_registryController.EnableDebugAsserts())
                {
                    AudioServiceLogger.Instance.LogInfoMessage(Name + ": debug Assertions are disabled, trying to reload configuration.", ServiceLogComponentsMask.AudioService);
                    // Without debug asserts the configuration is reloaded in place, and a failed
                    // reload throws rather than keeping the mismatched data.
                    if (!config.UpdateConfiguration())
                    {
                        throw new Exception(string.Format("Failed to reload configuration for stage: {0}.", m_stage));
                    }
                    configHash = GetConfigurationHash(config);
                    if (m_hash != configHash)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(Name + ": Reloaded configuration hash: " + configHash + " is different than pattern: " + m_hash + ".", ServiceLogComponentsMask.AudioService);
                        // If the reloaded data still differs, its hash becomes the new pattern, so
                        // the same mismatch is not reported again on the next run.
                        m_hash = configHash; //Probably not a problem
                    }
                }
                else
                {
                    DumpConfiguration();
                }
            }
            // Every path that does not throw returns true, so mismatches show up only in logs,
            // reloads or dumps.
            return true;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // With debug asserts on, the exception is rethrown; otherwise it ends here.
            if (m_registryController.EnableDebugAsserts())
            {
                throw _ex;
            }
        }

        private string GetConfigurationHash(IWovConfiguration _configuration)
        {
            object config = _configuration.GetStageConfigurationObject(m_stage);
            string hash = string.Empty;
            // A HighPower configuration is a list of DvWovConfig, while LowPower and ExclusiveMode
            // use a single DSP blob. Any other stage throws, so the guard handles only these three
            // stages.
            if (m_stage == ConfigurationStage.HighPower)
            {
                hash = GetConfigurationBlobHash(config as List<DvWovConfig>);
            }
            else if (m_stage == ConfigurationStage.LowPower || m_stage == ConfigurationStage.ExclusiveMode)
            {
                hash = GetConfigurationBlobHash(config as IDspBlob);
            }
            else
            {
                throw new NotImplementedException(string.Format("Configurator: {0} does not support ConfigurationStage: {1}.", Name, m_stage));
            }

            return hash;
        }

        private string GetConfigurationBlobHash(IDspBlob _dspBlob)
        {
            return Md5Helper.CalculateFileMd5(_dspBlob.Blob);
        }

        private string GetConfigurationBlobHash(List<DvWovConfig> _dvWovConfigList)
        {
            // Hashes each entry of each config in order and joins the hashes with underscores. For
            // example, two configs with two and one entries give h1_h2_h3. An empty list gives an
            // empty string, which ConfigurationMethod treats as no pattern, so it sets a new
            // baseline on the next run.
            IEnumerable<string> listEntriesHashes = _dvWovConfigList.SelectMany(cfg => cfg.DvConfigEntries.Select(entry => Md5Helper.CalculateFileMd5(entry.ToByteArray())));
            return string.Join("_", listEntriesHashes);
        }

        private bool HasConfigurationChanged(IWovConfiguration _currentConfiguration)
        {
            int index = 0;
            // The null and count checks come first, so the lambda, which advances index once per
            // element of the stored list, never reads past the end of the current list. TrueForAll
            // stops at the first unequal pair. Elements are compared by position, so a reordered
            // list counts as changed.
            return m_lastConfiguration == null ||
                m_lastConfiguration.Language != _currentConfiguration.Language ||
                m_lastConfiguration.GetPaConfigurations().Count != _currentConfiguration.GetPaConfigurations().Count ||
                !m_lastConfiguration.GetPaConfigurations().TrueForAll(config => config.Equals(_currentConfiguration.GetPaConfigurations()[index++]));
        }

        private void DumpConfiguration()
        {
            string dumpFileName = "CorruptedConfiguration_" + Name + ".bin";
            byte[] corruptedBlob = new byte[0];
            object config = m_getWovConfiguration.Invoke().GetStageConfigurationObject(m_stage);
            if (m_stage == ConfigurationStage.HighPower)
            {
                // For HighPower, the blobs of all list entries are joined into one byte array in
                // list order.
                corruptedBlob = (config as List<DvWovConfig>).SelectMany(cfg => cfg.GetBlob()).ToArray();
            }
            else if (m_stage == ConfigurationStage.LowPower || 
                     m_stage == ConfigurationStage.ExclusiveMode)
            {
                corruptedBlob = (config as IDspBlob).Blob;
            }
            // Dump current configuration into file.
            AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Creating dump file: {0}, size: {1}.", dumpFileName, corruptedBlob.Length), ServiceLogComponentsMask.AudioService);
            // FileMode.Create overwrites any earlier dump with the same name, so only the latest
            // dump for each guard is kept.
            using (BinaryWriter writer = new BinaryWriter(m_storageProvider.GetStream(dumpFileName, FileMode.Create)))
            {
                writer.Write(corruptedBlob);
            }
        }
    }
}
