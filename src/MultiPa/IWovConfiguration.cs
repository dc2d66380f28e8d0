namespace MiteRia.MultiPa
{
    using System;
    using System.Collections.Generic;
    using MiteRia.DataTypes;

    /// <summary>
    /// WoV configuration interface containing methods to manipulate the configuration
    /// </summary>
    public interface IWovConfiguration
    {
        /// <summary>
        /// Creates a new registered assistant 
        /// </summary>
        /// <param name="_appGuid">Assistant identification</param>
        /// <param name="_vendorAcronym">[Not Used] Vendor Acronym</param>
        /// <param name="_appLanguage">Assistant language</param>
        /// <returns>[Not Used] Error Codes</returns>
        MultiPaSetupErrorCodes Add(Guid _appGuid, string _vendorAcronym, uint _appLanguage);

        /// <summary>
        /// Deletes a given assistant
        /// </summary>
        /// <param name="_appGuid">Assistant identification</param>
        void Remove(Guid _appGuid);

        /// <summary>
        /// Gets an assistant from the configuration file
        /// </summary>
        /// <param name="_appGuid">Assistant identification to find</param>
        /// <returns>Configuration corresponding to given app</returns>
        PaWovConfiguration Get(Guid _appGuid);

        /// <summary>
        /// Queries the capabilities of the intel wov dsp driver
        /// </summary>
        /// <param name="_appAcronym">[Not Used] App acronym</param>
        /// <param name="_numberOfSupportedLanguages">Number of supported languages</param>
        /// <param name="_supportedLanguages">Array of supported languages</param>
        /// <returns>[Not Used] Error codes </returns>
        MultiPaSetupErrorCodes QueryCapabilities(string _appAcronym, ref ushort _numberOfSupportedLanguages, ref uint[] _supportedLanguages);

        /// <summary>
        /// Gets the current language of the configuration object
        /// </summary>
        /// <param name="_currentLanguage">Configuration language</param>
        /// <param name="_numberOfActivePas">Number of known PAs in configuration</param>
        /// <returns>[Not Used] Error codes </returns>
        MultiPaSetupErrorCodes QueryCurrentLanguage(ref uint _currentLanguage, ref ushort _numberOfActivePas);

        /// <summary>
        /// Registers a secure pdt asset
        /// </summary>
        /// <param name="_appGuid">App guid to register</param>
        /// <param name="_flags">[Not Used] capabilities flags</param>
        /// <returns>[Not Used] Error codes</returns>
        MultiPaSetupErrorCodes RegisterPdt(Guid _appGuid, uint _flags = 0);

        /// <summary>
        /// Unregisters a secure pdt asset
        /// </summary>
        /// <param name="_appGuid">App guid to unregister</param>
        /// <returns>[Not Used] Error codes</returns>
        MultiPaSetupErrorCodes UnregisterPdt(Guid _appGuid);

        /// <summary>
        /// Registers a secure udt asset
        /// </summary>
        /// <param name="_appGuid">App guid to register the asset</param>
        /// <param name="_udtModelIdentifier">Udt identifier</param>
        /// <param name="_phraseModelPath">Sse model path</param>
        /// <param name="_reserved">[reserved] whatever</param>
        /// <param name="_flags">[not used] capability flag</param>
        /// <returns>[not used] error codes</returns>
        MultiPaSetupErrorCodes RegisterUdt(Guid _appGuid, uint _udtModelIdentifier, string _phraseModelPath, string _reserved = "", uint _flags = 0);

        /// <summary>
        /// Unregisters an udt asset
        /// </summary>
        /// <param name="_appGuid">Owner app</param>
        /// <param name="_udtModelIdentifier">Udt asset identification</param>
        /// <returns>[Not Used] Error codes</returns>
        MultiPaSetupErrorCodes UnregisterUdt(Guid _appGuid, uint _udtModelIdentifier);

        /// <summary>
        /// Registers a secure sv asset
        /// </summary>
        /// <param name="_appGuid">Owner app</param>
        /// <param name="_udtModelIdentifier">Sv parent udt identifier</param>
        /// <param name="_svModelIdentifier">Sv asset identifier</param>
        /// <param name="_svModelPath">Sv model path</param>
        /// <param name="_reserved">[reserved] whatever</param>
        /// <returns>[Not Used] Error codes</returns>
        MultiPaSetupErrorCodes AddSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier, string _svModelPath, string _reserved = "");

        /// <summary>
        /// Deletes an sv model from the config
        /// </summary>
        /// <param name="_appGuid">Owner app guid</param>
        /// <param name="_udtModelIdentifier">Udt indetifier</param>
        /// <param name="_svModelIdentifier">Sv identifier</param>
        /// <returns>[Not Used] Error codes</returns>
        MultiPaSetupErrorCodes RemoveSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier);

        /// <summary>
        /// Stores the configuration object in a file
        /// </summary>
        void Serialize();

        /// <summary>
        /// Loads the serialized file, and rebuilds the object
        /// </summary>
        void Deserialize();

        /// <summary>
        /// Gets the MultiPa model explorer for a specific stage
        /// </summary>
        /// <param name="_stage">Stage we want the files from (pde, fde, ...)</param>
        /// <returns>An interface with methods to get the model path</returns>
        IMultiPaModelsExplorer GetMultiPaModelsExplorer(ConfigurationStage _stage);

        /// <summary>
        /// Gets a list of all Single PA model explorers used to explore the directories of the SSE's
        /// </summary>
        /// <returns>Single PA models explorers</returns>
        Dictionary<PersonalAssistant, ISinglePaModelsExplorer> GetSinglePaModelsExplorers();

        /// <summary>
        /// Gets the models (directory) controller that can give information about every detected SSE, on a specific language (including MultiPa)
        /// </summary>
        /// <returns>Wov models controller</returns>
        IWovModelsController GetModelsController();

        /// <summary>
        /// Gets all registered assistants configurations
        /// </summary>
        /// <returns>Registered assistant configurations</returns>
        List<PaWovConfiguration> GetPaConfigurations();

        /// <summary>
        /// Gets the model bundle for a specific configuration stage
        /// </summary>
        /// <param name="_stage">Configuration stage</param>
        /// <returns>Models bundle object</returns>
        object GetStageConfigurationObject(ConfigurationStage _stage);

        /// <summary>
        /// Gets the registered assistants on the configuration
        /// </summary>
        /// <param name="_includeHwKws">True if want to include the HWKWS on the list</param>
        /// <returns>Registered assistants configurations</returns>
        List<PaWovConfiguration> GetRegisteredAssistants(bool _includeHwKws = true);

        /// <summary>
        /// Clones the configuration object
        /// </summary>
        /// <returns>Configuration clone</returns>
        IWovConfiguration Copy();

        /// <summary>
        /// Updates the models on the current configuration depending on the directories content
        /// </summary>
        /// <returns>True if assistants were updated, false otherwise</returns>
        bool UpdateConfiguration();

        /// <summary>
        /// Gets the personal assistant corresponding to the given KWD ID
        /// </summary>
        /// <param name="_kpId">KWD Id</param>
        /// <returns>Personal Assistant</returns>
        PersonalAssistant GetPersonalAssistant(int _kpId);

        /// <summary>
        /// Language (culture name, e.g. en-US) of the subscribed assistants; empty while none is
        /// subscribed
        /// </summary>
        string Language { get; }

        /// <summary>
        /// Gets the wake-on-voice mode the configuration is for
        /// </summary>
        /// <returns>WoV mode</returns>
        WovMode GetWovMode();

        /// <summary>
        /// Gets the onset buffer length (ms of audio before the key phrase) clients get
        /// </summary>
        /// <returns>Onset buffer length in ms</returns>
        uint GetOnsetBufferLength();

        /// <summary>
        /// Sets the onset buffer length for a subscribed assistant's streams
        /// </summary>
        /// <param name="_appGuid">Assistant identification</param>
        /// <param name="_onsetBufferLength">Onset buffer length in ms</param>
        /// <returns>Error codes</returns>
        MultiPaSetupErrorCodes SetOnsetBufferLength(Guid _appGuid, uint _onsetBufferLength);

        /// <summary>
        /// Gets whether an assistant supports self barge-in (detection while it streams)
        /// </summary>
        /// <param name="_appGuid">Assistant identification</param>
        /// <param name="_isSupported">Self barge-in support</param>
        /// <returns>Error codes</returns>
        MultiPaSetupErrorCodes GetSelfBargeInSupport(Guid _appGuid, out bool _isSupported);

        /// <summary>
        /// Sets whether an assistant supports self barge-in
        /// </summary>
        /// <param name="_appGuid">Assistant identification</param>
        /// <param name="_isSupported">Self barge-in support</param>
        /// <returns>Error codes</returns>
        MultiPaSetupErrorCodes SetSelfBargeInSupport(Guid _appGuid, bool _isSupported);
    }
}
