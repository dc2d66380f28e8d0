/*
 * Holds the wake-on-voice setup shared by all clients: at most two subscribed assistants in one
 * language, each with a PDT flag, UDT phrase models and SV speaker models, plus the onset buffer
 * length and the self barge-in flags. Add accepts an assistant only after a subscribe strategy has
 * checked its models, and it keeps the explorers that strategy returns. UpdateConfiguration later
 * runs the per-stage composers with this object, which read those explorers. Model files given by
 * path are copied under ModelsStorePath and deleted again on unregister. Serialize and Deserialize
 * keep the state in an XML file, and Deserialize rebuilds the explorers, which are never stored.
 */
namespace MiteRia.MultiPa
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using MiteRia.ConfigurationComposers;
    using MiteRia.DataTypes;
    using MiteRia.Logger;
    using MiteRia.Misc;
    using MiteRia.Misc.DirectoryExplorer;
    using MiteRia.MultiPa.Strategies;

    /// <summary>
    /// The subscribed assistants, their key phrase (PDT/UDT) and speaker (SV) models and the
    /// language they share, with the configuration objects composed from them for each stage.
    /// User models given by path are copied into the models store, so the configuration does not
    /// depend on the client's files.
    /// </summary>
    public class WovConfiguration : IWovConfiguration
    {
        /// <summary>
        /// At most this many assistants are subscribed at a time.
        /// </summary>
        public const int MaxAssistantsCount = 2;

        /// <summary>
        /// Onset buffer length clients get until an assistant sets another one.
        /// </summary>
        public const uint DefaultOnsetBufferLength = 2000;

        /// <summary>
        /// The source of the single- and multi-assistant model explorers and of the
        /// supported-language lists.
        /// </summary>
        private readonly IWovModelsController m_modelsController;
        private readonly PaSubscribeStrategy m_paSubscribeStrategy;
        private readonly PaSubscribeStrategy m_singlePaSubscribeStrategy;
        /// <summary>
        /// The stages UpdateConfiguration composes and GetMultiPaModelsExplorers looks up; a stage
        /// without a composer entry is skipped when composing.
        /// </summary>
        private readonly List<ConfigurationStage> m_supportedStages;
        private readonly Dictionary<ConfigurationStage, IWovConfigurationObjectComposer> m_composers;
        private readonly WovMode m_wovMode;

        /// <summary>
        /// Kept in subscription order. Get returns the first entry with a matching id, and Add
        /// refuses a second entry for an id already present.
        /// </summary>
        private List<PaWovConfiguration> m_paConfigurations = new List<PaWovConfiguration>();
        /// <summary>
        /// One explorer per subscribed assistant, filled by Add or Deserialize and removed with the
        /// assistant. GetPersonalAssistant walks these keys.
        /// </summary>
        private Dictionary<PersonalAssistant, ISinglePaModelsExplorer> m_singlePaExplorers = new Dictionary<PersonalAssistant, ISinglePaModelsExplorer>();
        /// <summary>
        /// Per-stage explorers of the multi-assistant models for the current language. Stages
        /// without such models have no entry.
        /// </summary>
        private Dictionary<ConfigurationStage, IMultiPaModelsExplorer> m_multiPaExplorers = new Dictionary<ConfigurationStage, IMultiPaModelsExplorer>();
        private List<Guid> m_selfBargeInAssistants = new List<Guid>();
        /// <summary>
        /// The language id shared by all subscribed assistants; it is 0 once the last one is
        /// removed.
        /// </summary>
        private uint m_languageId;
        /// <summary>
        /// One value for all assistants: the last SetOnsetBufferLength wins, and Serialize stores
        /// it.
        /// </summary>
        private uint m_onsetBufferLength = DefaultOnsetBufferLength;

        /// <summary>
        /// _paSubscribeStrategy decides for an assistant that joins others, _singlePaSubscribeStrategy
        /// for one that is the only subscribed assistant.
        /// </summary>
        public WovConfiguration(IWovModelsController _modelsController, PaSubscribeStrategy _paSubscribeStrategy, PaSubscribeStrategy _singlePaSubscribeStrategy,
            List<ConfigurationStage> _supportedStages, Dictionary<ConfigurationStage, IWovConfigurationObjectComposer> _composers, WovMode _wovMode = WovMode.Mpa)
        {
            m_modelsController = _modelsController;
            m_paSubscribeStrategy = _paSubscribeStrategy;
            m_singlePaSubscribeStrategy = _singlePaSubscribeStrategy;
            m_supportedStages = _supportedStages;
            m_composers = _composers;
            m_wovMode = _wovMode;
        }

        /// <summary>
        /// File the configuration is stored in; none: it is not stored.
        /// </summary>
        public string StorageFilePath { get; set; }

        /// <summary>
        /// Directory the user models are copied into; none: they are used where the client has them.
        /// </summary>
        public string ModelsStorePath { get; set; }

        /// <summary>
        /// The culture name of the stored language id, which Deserialize and
        /// GetMultiPaModelsExplorer use to look up model directories.
        /// </summary>
        public string Language => ConversionHelper.GetLanguageCultureName((int)m_languageId);

        public MultiPaSetupErrorCodes Add(Guid _appGuid, string _vendorAcronym, uint _appLanguage)
        {
            // The reserved auto-subscribe GUID stands for the built-in HWKWS assistant, so it is
            // stored under that assistant's id and acronym.
            bool autoSubscribedHwkws = _appGuid == PersonalAssistant.AutoSubscribedHwkwsGuid;
            Guid assistantId = autoSubscribedHwkws ? PersonalAssistant.HwkwsAssistant.Id : _appGuid;
            // A second subscription fails, and the code reports an auto-subscribed duplicate
            // differently from one a client subscribed.
            if (Get(assistantId) != null)
            {
                return Get(assistantId).Assistant.IsAutoSubscribed ? MultiPaSetupErrorCodes.MultiPaAutoSubscribeAlreadySubscribed : MultiPaSetupErrorCodes.MultiPaAlreadySubscribed;
            }

            // With two assistants subscribed, a third is refused before its language or models are
            // checked.
            if (m_paConfigurations.Count >= MaxAssistantsCount)
            {
                AudioServiceLogger.Instance.LogMessage($"Assistant {_vendorAcronym} not subscribed: {m_paConfigurations.Count} assistants already subscribed.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return MultiPaSetupErrorCodes.MultiPaMaximalNumberOfPaReached;
            }

            // A language id that converts to no culture name, or an empty acronym, is an invalid
            // argument.
            string language = ConversionHelper.GetLanguageCultureName((int)_appLanguage);
            if (string.IsNullOrEmpty(_vendorAcronym) || string.IsNullOrEmpty(language))
            {
                return MultiPaSetupErrorCodes.MultiPaInvalidArgument;
            }

            // All assistants listen in one language, the one of the first subscribed assistant.
            if (m_paConfigurations.Any() && _appLanguage != m_languageId)
            {
                AudioServiceLogger.Instance.LogMessage($"Assistant {_vendorAcronym} not subscribed: language {language} differs from {Language}.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return MultiPaSetupErrorCodes.MultiPaLanguageNotSupported;
            }

            var assistant = new PersonalAssistant(assistantId, autoSubscribedHwkws ? PersonalAssistant.HwkwsAssistant.Acronym : _vendorAcronym)
            {
                IsAutoSubscribed = autoSubscribedHwkws
            };

            // The first assistant goes through the single-assistant strategy with explorers
            // freshly built for its language. A later one goes through the joining strategy with
            // the explorers kept since the first.
            var strategy = m_paConfigurations.Any() ? m_paSubscribeStrategy : m_singlePaSubscribeStrategy;
            // The explorers the strategy checks learn the assistant's models and are kept for the
            // composers.
            var multiPaModels = m_paConfigurations.Any() ? m_multiPaExplorers : GetMultiPaModelsExplorers(language);
            ISinglePaModelsExplorer singlePaModels;
            // Nothing is stored unless the strategy accepts. On success the strategy also returns
            // the assistant's single-assistant explorer.
            if (!strategy.IsPaSupported(assistant, language, m_modelsController, m_supportedStages, multiPaModels, out singlePaModels))
            {
                return MultiPaSetupErrorCodes.MultiPaLanguageNotSupported;
            }

            // State changes only after all checks have passed; for a later assistant, m_languageId
            // is set to the value it already holds.
            m_paConfigurations.Add(new PaWovConfiguration(assistant));
            m_singlePaExplorers[assistant] = singlePaModels;
            m_multiPaExplorers = multiPaModels;
            m_languageId = _appLanguage;
            AudioServiceLogger.Instance.LogInfoMessage($"Assistant subscribed: {assistant} Language: {language}.", ServiceLogComponentsMask.AudioService);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public void Remove(Guid _appGuid)
        {
            // ToList takes a snapshot so the list can change inside the loop. Stored UDT and SV
            // copies are deleted before the configuration goes.
            foreach (var config in m_paConfigurations.Where(config => config.Assistant.Id.Equals(_appGuid)).ToList())
            {
                config.Udt.ForEach(udt => DeleteStoredModels(udt));
                m_paConfigurations.Remove(config);
                m_singlePaExplorers.Remove(config.Assistant);
                m_selfBargeInAssistants.Remove(_appGuid);
                AudioServiceLogger.Instance.LogInfoMessage($"Assistant unsubscribed: {config.Assistant}", ServiceLogComponentsMask.AudioService);
            }

            // Once the last assistant is gone, the language and the multi-assistant explorers are
            // cleared. The next Add then starts over in its own language through the
            // single-assistant path.
            if (!m_paConfigurations.Any())
            {
                m_languageId = 0;
                m_multiPaExplorers = new Dictionary<ConfigurationStage, IMultiPaModelsExplorer>();
            }
        }

        /// <summary>
        /// Null when the id is not subscribed; the methods below then report NotSubscribed.
        /// </summary>
        public PaWovConfiguration Get(Guid _appGuid)
        {
            return m_paConfigurations.FirstOrDefault(config => config.Assistant.Id.Equals(_appGuid));
        }

        /// <summary>
        /// A null or too short language array asks for the count only (then MultiPaInvalidArgument
        /// when an array was given).
        /// </summary>
        public MultiPaSetupErrorCodes QueryCapabilities(string _appAcronym, ref ushort _numberOfSupportedLanguages, ref uint[] _supportedLanguages)
        {
            IEnumerable<uint> singlePaLanguages;
            IEnumerable<uint> multiPaLanguages;
            // Both directory kinds are queried and the joining strategy merges the two lists,
            // whether or not any assistant is subscribed.
            m_modelsController.GetSupportedLanguages(_appAcronym, DirectoryType.SinglePa, out singlePaLanguages);
            m_modelsController.GetSupportedLanguages(_appAcronym, DirectoryType.MultiPa, out multiPaLanguages);
            var languages = m_paSubscribeStrategy.GetSupportedLanguages(multiPaLanguages, singlePaLanguages).ToList();

            AudioServiceLogger.Instance.LogInfoMessage($"Languages supported for {_appAcronym}: {string.Join(", ", languages.Select(id => ConversionHelper.GetLanguageCultureName((int)id)))}.",
                ServiceLogComponentsMask.AudioService);

            // The count is set before the array checks, so a caller can pass null once, allocate
            // that many entries and call again. Example: three languages and a two-element array
            // give a count of 3 and MultiPaInvalidArgument.
            _numberOfSupportedLanguages = (ushort)languages.Count;
            if (_supportedLanguages == null)
            {
                return MultiPaSetupErrorCodes.MultiPaSuccess;
            }

            if (_supportedLanguages.Length < languages.Count)
            {
                return MultiPaSetupErrorCodes.MultiPaInvalidArgument;
            }

            // Elements beyond the count keep their old values.
            languages.CopyTo(_supportedLanguages);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public MultiPaSetupErrorCodes QueryCurrentLanguage(ref uint _currentLanguage, ref ushort _numberOfActivePas)
        {
            _currentLanguage = m_languageId;
            // The count leaves out the HWKWS assistant and any assistant with neither a PDT nor a
            // UDT registered.
            _numberOfActivePas = (ushort)GetRegisteredAssistants(false).Count;
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public MultiPaSetupErrorCodes RegisterPdt(Guid _appGuid, uint _flags = 0)
        {
            var config = Get(_appGuid);
            if (config == null)
            {
                return NotSubscribed(_appGuid);
            }

            // Only the assistant's PDT flag changes here; recomposing the stage configurations
            // happens in UpdateConfiguration.
            config.AddPdt();
            AudioServiceLogger.Instance.LogInfoMessage($"Pdt registered for assistant: {config.Assistant}", ServiceLogComponentsMask.AudioService);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public MultiPaSetupErrorCodes UnregisterPdt(Guid _appGuid)
        {
            var config = Get(_appGuid);
            if (config == null)
            {
                return NotSubscribed(_appGuid);
            }

            config.RemovePdt();
            AudioServiceLogger.Instance.LogInfoMessage($"Pdt unregistered for assistant: {config.Assistant}", ServiceLogComponentsMask.AudioService);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public MultiPaSetupErrorCodes RegisterUdt(Guid _appGuid, uint _udtModelIdentifier, string _phraseModelPath, string _reserved = "", uint _flags = 0)
        {
            var config = Get(_appGuid);
            if (config == null)
            {
                return NotSubscribed(_appGuid);
            }

            // A UDT id may appear once per assistant; the same id under another assistant is not
            // checked.
            if (config.Udt.Any(udt => udt.Id == _udtModelIdentifier))
            {
                return MultiPaSetupErrorCodes.MultiPaModelIdAlreadyInUse;
            }

            string storedPath;
            // The file is copied as udt_<id> plus its original extension, e.g. udt_5.kp, into
            // <ModelsStorePath>/<assistant id>, overwriting an existing copy.
            var result = StoreModel(config.Assistant, _phraseModelPath, $"udt_{_udtModelIdentifier}", out storedPath);
            if (result == MultiPaSetupErrorCodes.MultiPaSuccess)
            {
                // The configuration records the stored path, which is the client's path only when
                // no models store is set.
                result = config.AddUdt(_udtModelIdentifier, storedPath);
            }

            return result;
        }

        public MultiPaSetupErrorCodes UnregisterUdt(Guid _appGuid, uint _udtModelIdentifier)
        {
            var config = Get(_appGuid);
            if (config == null)
            {
                return NotSubscribed(_appGuid);
            }

            // The files are deleted first, because RemoveUdt drops the UDT and with it the paths
            // of its SV models. An unknown id changes nothing and still succeeds.
            config.Udt.Where(udt => udt.Id == _udtModelIdentifier).ToList().ForEach(DeleteStoredModels);
            config.RemoveUdt(_udtModelIdentifier);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public MultiPaSetupErrorCodes AddSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier, string _svModelPath, string _reserved = "")
        {
            var config = Get(_appGuid);
            if (config == null)
            {
                return NotSubscribed(_appGuid);
            }

            // A speaker model can attach only to a UDT already registered for this assistant.
            if (!config.Udt.Any(udt => udt.Id == _udtModelIdentifier))
            {
                return MultiPaSetupErrorCodes.MultiPaUdtModelNotRegistered;
            }

            string storedPath;
            // The speaker_ prefix tells the speaker model from the phrase model (see
            // MultiChannelConfigFactory).
            var result = StoreModel(config.Assistant, _svModelPath, $"speaker_{_udtModelIdentifier}_{_svModelIdentifier}", out storedPath);
            if (result == MultiPaSetupErrorCodes.MultiPaSuccess)
            {
                result = config.AddSv(_udtModelIdentifier, _svModelIdentifier, storedPath);
            }

            return result;
        }

        public MultiPaSetupErrorCodes RemoveSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier)
        {
            var config = Get(_appGuid);
            if (config == null)
            {
                return NotSubscribed(_appGuid);
            }

            var udt = config.Udt.FirstOrDefault(model => model.Id == _udtModelIdentifier);
            // The SV copy is deleted before RemoveSv forgets its path. Unknown UDT or SV ids still
            // report success.
            udt?.SvModels.Where(sv => sv.Id == _svModelIdentifier).ToList().ForEach(sv => DeleteStoredFile(sv.Path));
            config.RemoveSv(_udtModelIdentifier, _svModelIdentifier);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public void Serialize()
        {
            // Without a storage path nothing is written, and Deserialize likewise reads nothing.
            if (string.IsNullOrEmpty(StorageFilePath))
            {
                return;
            }

            // Explorers are not stored; Deserialize rebuilds them from the models directories.
            var data = new StoredConfiguration
            {
                LanguageId = m_languageId,
                OnsetBufferLength = m_onsetBufferLength,
                SelfBargeInAssistants = m_selfBargeInAssistants,
                Assistants = m_paConfigurations
            };

            // File.Create replaces any earlier file at the path.
            using (var stream = File.Create(StorageFilePath))
            {
                new XmlSerializer(typeof(StoredConfiguration)).Serialize(stream, data);
            }

            AudioServiceLogger.Instance.LogVerboseMessage($"WoV configuration stored in: {StorageFilePath}.", ServiceLogComponentsMask.AudioService);
        }

        public void Deserialize()
        {
            if (string.IsNullOrEmpty(StorageFilePath) || !File.Exists(StorageFilePath))
            {
                return;
            }

            StoredConfiguration data;
            using (var stream = File.OpenRead(StorageFilePath))
            {
                data = (StoredConfiguration)new XmlSerializer(typeof(StoredConfiguration)).Deserialize(stream);
            }

            // The language is restored first, because Language, which the explorer lookups below
            // use, derives from it.
            m_languageId = data.LanguageId;
            m_onsetBufferLength = data.OnsetBufferLength;
            m_selfBargeInAssistants = data.SelfBargeInAssistants ?? new List<Guid>();
            m_paConfigurations = new List<PaWovConfiguration>();
            m_singlePaExplorers = new Dictionary<PersonalAssistant, ISinglePaModelsExplorer>();
            m_multiPaExplorers = GetMultiPaModelsExplorers(Language);
            foreach (var config in data.Assistants ?? new List<PaWovConfiguration>())
            {
                // A stored assistant is kept only while a single-assistant explorer can still be
                // found for it in this language.
                var explorer = m_modelsController.GetSinglePaDirectoryExplorer(config.Assistant, Language);
                if (explorer == null)
                {
                    AudioServiceLogger.Instance.LogWarningMessage($"Stored assistant dropped, its {Language} models are gone: {config.Assistant}", ServiceLogComponentsMask.AudioService);
                    continue;
                }

                m_paConfigurations.Add(config);
                m_singlePaExplorers[config.Assistant] = explorer;
                // Lets each multi-assistant explorer learn this assistant's models, as the
                // strategy check does in Add.
                m_multiPaExplorers.Values.ToList().ForEach(multiPaExplorer => multiPaExplorer.AreMultiPaModelsAvailable(config.Assistant));
            }

            // With every stored assistant dropped, the language goes back to 0.
            if (!m_paConfigurations.Any())
            {
                m_languageId = 0;
            }

            AudioServiceLogger.Instance.LogInfoMessage($"WoV configuration loaded from: {StorageFilePath}, {m_paConfigurations.Count} assistants.", ServiceLogComponentsMask.AudioService);
        }

        public IMultiPaModelsExplorer GetMultiPaModelsExplorer(ConfigurationStage _stage)
        {
            IMultiPaModelsExplorer explorer;
            // A stage with no kept explorer is asked of the models controller on every call, and
            // the answer is not kept.
            return m_multiPaExplorers.TryGetValue(_stage, out explorer) ? explorer : m_modelsController.GetMultiPaDirectoryExplorer(Language, _stage);
        }

        public Dictionary<PersonalAssistant, ISinglePaModelsExplorer> GetSinglePaModelsExplorers()
        {
            // Returns the live dictionary itself, so a caller's changes change this configuration;
            // GetPaConfigurations does the same with its list.
            return m_singlePaExplorers;
        }

        public IWovModelsController GetModelsController()
        {
            return m_modelsController;
        }

        public List<PaWovConfiguration> GetPaConfigurations()
        {
            return m_paConfigurations;
        }

        public object GetStageConfigurationObject(ConfigurationStage _stage)
        {
            IWovConfigurationObjectComposer composer;
            // Null for a stage with no composer.
            return m_composers.TryGetValue(_stage, out composer) ? composer.Get() : null;
        }

        /// <summary>
        /// Registered: subscribed with a key phrase model (PDT or UDT) to detect.
        /// </summary>
        public List<PaWovConfiguration> GetRegisteredAssistants(bool _includeHwKws = true)
        {
            // Example: a subscribed assistant with no PDT and no UDT is left out, and with
            // _includeHwKws false the HWKWS assistant is left out too.
            return m_paConfigurations
                .Where(config => config.Pdt || config.Udt.Any())
                .Where(config => _includeHwKws || !config.Assistant.IsHwKws())
                .ToList();
        }

        public IWovConfiguration Copy()
        {
            // The lists, dictionaries and each assistant configuration are new, so the copy can
            // change on its own. The controller, strategies, composers and explorers are shared,
            // so UpdateConfiguration on the copy refreshes the same composers.
            return new WovConfiguration(m_modelsController, m_paSubscribeStrategy, m_singlePaSubscribeStrategy, m_supportedStages, m_composers, m_wovMode)
            {
                StorageFilePath = StorageFilePath,
                ModelsStorePath = ModelsStorePath,
                m_paConfigurations = m_paConfigurations.Select(config => config.Copy()).ToList(),
                m_singlePaExplorers = new Dictionary<PersonalAssistant, ISinglePaModelsExplorer>(m_singlePaExplorers),
                m_multiPaExplorers = new Dictionary<ConfigurationStage, IMultiPaModelsExplorer>(m_multiPaExplorers),
                m_selfBargeInAssistants = new List<Guid>(m_selfBargeInAssistants),
                m_languageId = m_languageId,
                m_onsetBufferLength = m_onsetBufferLength
            };
        }

        /// <summary>
        /// Composes the configuration objects of the supported stages from the models; false when
        /// a stage's models cannot be composed.
        /// </summary>
        public bool UpdateConfiguration()
        {
            bool result = true;
            // Every stage is tried even after a failure, so the log names each failing stage.
            foreach (var stage in m_supportedStages.Where(stage => m_composers.ContainsKey(stage)))
            {
                if (!m_composers[stage].Refresh(this))
                {
                    AudioServiceLogger.Instance.LogMessage($"Failed to compose {stage} configuration.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// The key phrase id is the index of the model in the DSP package, which holds each
        /// assistant's PDT and then its UDTs, assistant after assistant.
        /// </summary>
        public PersonalAssistant GetPersonalAssistant(int _kpId)
        {
            // Example: assistant A with a PDT and two UDTs, then assistant B with one UDT, give
            // ids 0 to 2 for A and 3 for B. An id of 4 or -1 gives null. The order follows the
            // explorer dictionary's keys.
            var models = new List<PersonalAssistant>();
            foreach (var assistant in m_singlePaExplorers.Keys)
            {
                var config = Get(assistant.Id);
                if (config == null)
                {
                    // An explorer left over for an assistant that is no longer subscribed adds no
                    // ids.
                    continue;
                }

                if (config.Pdt)
                {
                    models.Add(assistant);
                }

                models.AddRange(config.Udt.Select(udt => assistant));
            }

            return _kpId >= 0 && _kpId < models.Count ? models[_kpId] : null;
        }

        public WovMode GetWovMode()
        {
            return m_wovMode;
        }

        public uint GetOnsetBufferLength()
        {
            return m_onsetBufferLength;
        }

        public MultiPaSetupErrorCodes SetOnsetBufferLength(Guid _appGuid, uint _onsetBufferLength)
        {
            if (Get(_appGuid) == null)
            {
                return NotSubscribed(_appGuid);
            }

            m_onsetBufferLength = _onsetBufferLength;
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public MultiPaSetupErrorCodes GetSelfBargeInSupport(Guid _appGuid, out bool _isSupported)
        {
            // _isSupported is taken from the list even for an id that is not subscribed, alongside
            // the error code.
            _isSupported = m_selfBargeInAssistants.Contains(_appGuid);
            return Get(_appGuid) == null ? NotSubscribed(_appGuid) : MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public MultiPaSetupErrorCodes SetSelfBargeInSupport(Guid _appGuid, bool _isSupported)
        {
            if (Get(_appGuid) == null)
            {
                return NotSubscribed(_appGuid);
            }

            // Removing first keeps at most one entry per assistant.
            m_selfBargeInAssistants.Remove(_appGuid);
            if (_isSupported)
            {
                m_selfBargeInAssistants.Add(_appGuid);
            }

            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        private Dictionary<ConfigurationStage, IMultiPaModelsExplorer> GetMultiPaModelsExplorers(string _language)
        {
            var explorers = new Dictionary<ConfigurationStage, IMultiPaModelsExplorer>();
            foreach (var stage in m_supportedStages)
            {
                var explorer = m_modelsController.GetMultiPaDirectoryExplorer(_language, stage);
                // A stage without multi-assistant models gets no entry, so
                // GetMultiPaModelsExplorer asks the controller again for it.
                if (explorer != null)
                {
                    explorers[stage] = explorer;
                }
            }

            return explorers;
        }

        private static MultiPaSetupErrorCodes NotSubscribed(Guid _appGuid)
        {
            AudioServiceLogger.Instance.LogMessage($"Assistant {_appGuid} is not subscribed.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            // Every not-subscribed case is logged as an error and reported as an invalid argument.
            return MultiPaSetupErrorCodes.MultiPaInvalidArgument;
        }

        private MultiPaSetupErrorCodes StoreModel(PersonalAssistant _assistant, string _modelPath, string _modelName, out string _storedPath)
        {
            // Without a models store, the client's own path is the one recorded.
            _storedPath = _modelPath;
            if (string.IsNullOrEmpty(_modelPath) || !File.Exists(_modelPath))
            {
                AudioServiceLogger.Instance.LogMessage($"Model file not found: {_modelPath}.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return MultiPaSetupErrorCodes.MultiPaInvalidArgument;
            }

            if (!string.IsNullOrEmpty(ModelsStorePath))
            {
                string directory = Path.Combine(ModelsStorePath, _assistant.Id.ToString());
                Directory.CreateDirectory(directory);
                _storedPath = Path.Combine(directory, _modelName + Path.GetExtension(_modelPath));
                // Overwriting lets a re-registered id replace its earlier copy.
                File.Copy(_modelPath, _storedPath, true);
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Model {_modelName} of assistant {_assistant.Acronym} stored at: {_storedPath}.", ServiceLogComponentsMask.AudioService);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        private void DeleteStoredModels(PaUdtConfiguration _udt)
        {
            _udt.SvModels.ForEach(sv => DeleteStoredFile(sv.Path));
            DeleteStoredFile(_udt.Udt);
        }

        /// <summary>
        /// Only copies in the models store are deleted, never a client's own file.
        /// </summary>
        private void DeleteStoredFile(string _path)
        {
            // Full paths are compared, so relative forms match. E.g. <store>/<id>/udt_5.kp is
            // deleted, while a client path outside the store is left alone.
            if (!string.IsNullOrEmpty(ModelsStorePath) && !string.IsNullOrEmpty(_path)
                && Path.GetFullPath(_path).StartsWith(Path.GetFullPath(ModelsStorePath)) && File.Exists(_path))
            {
                File.Delete(_path);
                AudioServiceLogger.Instance.LogInfoMessage($"Stored model deleted: {_path}.", ServiceLogComponentsMask.AudioService);
            }
        }

        /// <summary>
        /// What Serialize stores.
        /// </summary>
        public class StoredConfiguration
        {
            /// <summary>
            /// XmlSerializer fills these public settable properties through the implicit
            /// parameterless constructor. A missing list comes back null, and Deserialize treats a
            /// null list as empty.
            /// </summary>
            public uint LanguageId { get; set; }

            public uint OnsetBufferLength { get; set; }

            public List<Guid> SelfBargeInAssistants { get; set; }

            public List<PaWovConfiguration> Assistants { get; set; }
        }
    }
}
