/*
 * Builds the list of per-assistant configurations for the high-power stage from model files on
 * storage. Refresh picks the assistants, moves the hardware keyword-spotting one to the front and,
 * for each one with Pdt set, calls GetConfigurationData. That method reads each file type in
 * m_configsTypes into an entry stored with its MD5. Get returns the list from the last Refresh,
 * and a failed Refresh keeps the previous list.
 */
namespace MiteRia.ConfigurationComposers
{
    using Controllers.RegistryControllers;
    using DataTypes.DvTypes;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Logger;
    using Misc;
    using Misc.DirectoryExplorer;
    using MultiPa;
    using StorageControl;

    public class DvWovConfigurationComposer : ConfigurationComposer
    {
        /// <summary>
        /// Maps each config type to the model file it is read from and a mandatory flag. A failure
        /// on a mandatory entry fails the whole assistant; any other failure is only logged.
        /// </summary>
        private readonly Dictionary<DvConfigType, Tuple<ModelFile, bool>> m_configsTypes =
            new Dictionary<DvConfigType, Tuple<ModelFile, bool>>
            {
                { DvConfigType.WovNonEcho, Tuple.Create(ModelFile.Hsc, true) }
            };

        private List<DvWovConfig> m_dvConfigs;
        private readonly IAudioRegistryController m_registryController;
        private readonly IStorageProvider m_storageProvider;

        public DvWovConfigurationComposer(IAudioRegistryController _registryController, IStorageProvider _storageProvider) : base(DataTypes.ConfigurationStage.HighPower)
        {
            m_dvConfigs = new List<DvWovConfig>();
            m_registryController = _registryController;
            m_storageProvider = _storageProvider;
        }
        
        public override object Get()
        {
            return m_dvConfigs;
        }

        public override bool Refresh(IWovConfiguration _configuration)
        {
            List<DvWovConfig> configs = new List<DvWovConfig>();

            // The inverted switch is passed to GetRegisteredAssistants, and when the switch is set
            // the list is cut down below to one assistant.
            var forceSingleVa2ndStageConfig = m_registryController.GetForceSingleVa2ndStageConfig();

            List<PaWovConfiguration> registeredAssistants =
                _configuration.GetRegisteredAssistants(!forceSingleVa2ndStageConfig);

            // Only the first assistant with Pdt set is kept; if none has it, the list is empty.
            if (forceSingleVa2ndStageConfig)
            {
                var pa = registeredAssistants.FirstOrDefault(x => x.Pdt);
                registeredAssistants = pa != null ? new List<PaWovConfiguration> {pa} : new List<PaWovConfiguration>();
            }

            if (!registeredAssistants.Any())
            {
                // Clear empties the same list object that earlier Get calls returned, while the
                // success path swaps in a new list instead.
                m_dvConfigs.Clear();
                return true;
            }

            // move hw kws assistant to the front
            var indexOfHwKws = registeredAssistants.FindIndex(assistant => assistant.Assistant.IsHwKws());
            // FindIndex gives -1 when no assistant is hardware keyword spotting and 0 when that
            // assistant is already first, so only a positive index needs the move. For example,
            // [A, B, Hw] becomes [Hw, A, B].
            if (indexOfHwKws > 0)
            {
                var hwKws = registeredAssistants[indexOfHwKws];
                registeredAssistants.RemoveAt(indexOfHwKws);
                registeredAssistants.Insert(0, hwKws);
            }

            var singlePaModelsExplorers = _configuration.GetSinglePaModelsExplorers();

            // Assistants without Pdt are skipped here, so the result can be empty even when
            // registeredAssistants was not.
            foreach (var assistant in registeredAssistants.Where(assistant => assistant.Pdt))
            {
                DvWovConfig config;
                if (!GetConfigurationData(assistant, singlePaModelsExplorers[assistant.Assistant], out config))
                {
                    // Returning before the assignment below keeps m_dvConfigs as it was after the
                    // last successful Refresh.
                    return false;
                }
                configs.Add(config);
            }
            m_dvConfigs = configs;
            return true;
        }


        private bool GetConfigurationData(PaWovConfiguration _configuration, ISinglePaModelsExplorer _modelsExplorer, out DvWovConfig _config)
        {
            // The out value is created before the loop, so it is always assigned, even when false
            // is returned with only some entries added.
            _config = new DvWovConfig(_configuration.Assistant);
            foreach (var tuple in m_configsTypes)
            {
                try
                {
                    var configPath = _modelsExplorer.GetFilePath(tuple.Value.Item1, Stage);
                    var stream = m_storageProvider.GetStream(configPath, FileMode.Open);

                    if (stream == null)
                    {
                        // Thrown only to reach the catch below, so a missing file is logged and
                        // judged by the mandatory flag like any other failure.
                        throw new Exception($"Failed to acquire config file {tuple.Value.Item1} for assistant: {_configuration.Assistant.Acronym}.");
                    }

                    byte[] fileContent;

                    using (var reader = new BinaryReader(stream))
                    {
                        // The whole stream is read at once, and disposing the reader also closes
                        // it. The checked cast raises OverflowException for streams over
                        // int.MaxValue bytes, which the catch handles too.
                        fileContent = reader.ReadBytes(checked((int)reader.BaseStream.Length));
                    }

                    _config.DvConfigEntries.Add(new DvConfigEntry(DvConfigIds.GetId(tuple.Key),
                        VaVendorIds.Intel,
                        _configuration.Assistant.Id,
                        fileContent,
                        configPath,
                        Md5Helper.CalculateFileMd5(fileContent)));
                }
                catch (Exception exception)
                {
                    AudioServiceLogger.Instance.LogWarningMessage($"Failed to compose {Stage}:{tuple.Key} (mandatory: {tuple.Value.Item2}) configuration for assistant:" +
                                                                  $" {_configuration.Assistant.Acronym}:\n{exception}.", ServiceLogComponentsMask.AudioService);
                    // Item2 is the mandatory flag. True stops at the first failed entry; false
                    // moves on to the next config type.
                    if (tuple.Value.Item2)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
