/*
 * Builds, for each assistant that GetRegisteredAssistants(false) returns, one multi-channel WoV
 * configuration from its models explorer, the models directory of its threshold file, its key
 * phrase models and the universal UBM file. Refresh builds the whole list first and only then
 * swaps it in, so Get keeps returning the last complete list. If any assistant lacks an explorer
 * or required files, or the factory returns null, Refresh returns false and the previous list
 * stays in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.ControlModuleWrapper.MultiChannelWovConfig;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Misc.DirectoryExplorer;
using MiteRia.MultiPa;

namespace MiteRia.ConfigurationComposers
{
    /// <summary>
    /// Composes the high power (second stage, on the host) configuration: one multi-channel WoV
    /// configuration per registered assistant, with its key phrase models (the PDT model, or each
    /// UDT with its first speaker model). The hardware keyword spotter has no high power stage.
    /// </summary>
    public class HighPowerConfigurationComposer : ConfigurationComposer
    {
        private const byte BeamsCount = 1;
        private const byte ChannelsCount = 1;

        private List<IMultiChannelWovConfig> m_configurations = new List<IMultiChannelWovConfig>();

        public HighPowerConfigurationComposer() : base(ConfigurationStage.HighPower)
        {
        }

        /// <summary>
        /// The caller gets the list instance itself, typed as object, from the last successful
        /// Refresh.
        /// </summary>
        public override object Get()
        {
            return m_configurations;
        }

        public override bool Refresh(IWovConfiguration _configuration)
        {
            var configurations = new List<IMultiChannelWovConfig>();
            var explorers = _configuration.GetSinglePaModelsExplorers();
            string ubm = _configuration.GetModelsController().GetUniversalFile(UniversalFilesExplorer.UniversalFile.Ubm);

            foreach (var paConfiguration in _configuration.GetRegisteredAssistants(false))
            {
                ISinglePaModelsExplorer explorer;
                // One unusable assistant fails the whole refresh, not just that assistant.
                if (!explorers.TryGetValue(paConfiguration.Assistant, out explorer) || !explorer.AreRequiredFilesAvailable(Stage))
                {
                    return false;
                }

                // The explorer takes the directory of the threshold file.
                var modelsDirectory = new ModelsDirectoryExplorer(explorer.GetFilePath(ModelFile.PdtThreshold, Stage), Stage);
                // Stays null when the assistant has no UDTs, so the factory gets no key phrase
                // table.
                string[,] keyPhraseModels = null;
                // Kept at int.MaxValue unless every UDT has a speaker model.
                float svThreshold = int.MaxValue;
                if (paConfiguration.Udt.Any())
                {
                    // One row per UDT: column 0 holds the key phrase model and column 1 holds the
                    // path of its first speaker model, or an empty string. For example, with UDT A
                    // having speaker models and UDT B having none, row 1 column 1 is empty and
                    // svThreshold stays int.MaxValue.
                    keyPhraseModels = new string[paConfiguration.Udt.Count, 2];
                    for (int i = 0; i < paConfiguration.Udt.Count; i++)
                    {
                        keyPhraseModels[i, 0] = paConfiguration.Udt[i].Udt;
                        keyPhraseModels[i, 1] = paConfiguration.Udt[i].SvModels.Select(sv => sv.Path).FirstOrDefault() ?? string.Empty;
                    }

                    // Speaker verification runs only when every key phrase has its speaker model.
                    if (paConfiguration.Udt.All(udt => udt.SvModels.Any()))
                    {
                        svThreshold = (float)modelsDirectory.GetThreshold(ModelFile.SvThreshold);
                    }
                }

                var wovConfig = MultiChannelConfigFactory.CreateMultiChannelWovConfig(paConfiguration.Assistant, svThreshold, modelsDirectory, keyPhraseModels,
                    ubm, BeamsCount, ChannelsCount, 0, 0, ModelFile.PdtThreshold);
                if (wovConfig == null)
                {
                    return false;
                }

                configurations.Add(wovConfig);
            }

            // The old configurations are disposed only after every new one has been built.
            m_configurations.ForEach(config => (config as IDisposable)?.Dispose());
            m_configurations = configurations;
            AudioServiceLogger.Instance.LogInfoMessage($"{Stage}: {m_configurations.Count} multi channel wov configurations.", ServiceLogComponentsMask.WovConfiguration);
            return true;
        }
    }
}
