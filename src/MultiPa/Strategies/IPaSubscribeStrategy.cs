namespace MiteRia.MultiPa.Strategies
{
    using System.Collections.Generic;
    using MiteRia.DataTypes;

    /// <summary>
    /// Interface for a strategy to add assistants
    /// </summary>
    public interface IPaSubscribeStrategy
    {
        /// <summary>
        /// Checks if Personal Assistant is supported based on given criteria
        /// </summary>
        /// <param name="_assistant">Personal assistant</param>
        /// <param name="_language">Language in string form</param>
        /// <param name="_wovModelsController">Wov Models controller</param>
        /// <param name="_mandatoryStages">List of mandatory configuration stages necessary to support an assistant</param>
        /// <param name="_multiPaModels">List of MultiPA models healthcheck objects</param>
        /// <param name="_singlePaModels">[OUT] Healthcheck for singlePA models</param>
        /// <returns>signalize if Personal Assistant is supported</returns>
        bool IsPaSupported(PersonalAssistant _assistant, string _language, IWovModelsController _wovModelsController, List<ConfigurationStage> _mandatoryStages, Dictionary<ConfigurationStage, IMultiPaModelsExplorer> _multiPaModels, out ISinglePaModelsExplorer _singlePaModels);

        /// <summary>
        /// Gets list of supported languages (IDs) based on two lists passed in parameter
        /// </summary>
        /// <param name="_multiPaLanguages">MultiPA supported languages (IDs)</param>
        /// <param name="_singlePaLanguages">SinglePA supported languages (IDs)</param>
        /// <returns>Collection with IDs of supported languages</returns>
        IEnumerable<uint> GetSupportedLanguages(IEnumerable<uint> _multiPaLanguages, IEnumerable<uint> _singlePaLanguages);
    }
}
