/*
 * Contract and shared checks for deciding whether a personal assistant can be subscribed and which
 * languages it offers. Concrete strategies combine the two protected checks. One asks the models
 * controller for the assistant's single-PA explorer and verifies its files for each mandatory
 * stage. The other requires every multi-PA explorer in the stage dictionary to have the
 * assistant's models.
 */
using System.Collections.Generic;
using System.Linq;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.MultiPa.Strategies
{
    public interface IPaSubscribeStrategy
    {
        bool IsPaSupported(PersonalAssistant _assistant,string _language, IWovModelsController _wovModelsController, List<ConfigurationStage> _mandatoryStages, Dictionary<ConfigurationStage, IMultiPaModelsExplorer> _multiPaModels, out ISinglePaModelsExplorer _singlePaModels);

        IEnumerable<uint> GetSupportedLanguages(IEnumerable<uint> _multiPaLanguages, IEnumerable<uint> _singlePaLanguages);
    }

    public abstract class PaSubscribeStrategy : IPaSubscribeStrategy
    {
        public abstract bool IsPaSupported(PersonalAssistant _assistant, string _language, IWovModelsController _wovModelsController,
            List<ConfigurationStage> _mandatoryStages, 
            Dictionary<ConfigurationStage, IMultiPaModelsExplorer> _multiPaModels, out ISinglePaModelsExplorer _singlePaModels);

        public abstract IEnumerable<uint> GetSupportedLanguages(IEnumerable<uint> _multiPaLanguages,
            IEnumerable<uint> _singlePaLanguages);

        protected bool VerifySingleModelsAreSupported(PersonalAssistant _assistant, string _language, IWovModelsController _wovModelsController,
            List<ConfigurationStage> _mandatoryStages, out ISinglePaModelsExplorer _singlePaModels)
        {
            // The explorer is passed out even when a later stage check fails, so callers should
            // rely on the return value rather than on a non-null out value.
            _singlePaModels = _wovModelsController.GetSinglePaDirectoryExplorer(_assistant, _language);
            if (_singlePaModels == null)
            {
                AudioServiceLogger.Instance.LogMessage("SinglePa models for assistant: " + _assistant.Acronym + " not found.",
                    System.Diagnostics.EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return false;
            }

            // Hardware keyword-spotting assistants skip the HighPower stage. Every other mandatory
            // stage must report its required files, and the first missing one stops the loop with
            // false. An empty stage list passes.
            foreach (var stage in _assistant.IsHwKws() ? _mandatoryStages.Where(stage=>!stage.Equals(ConfigurationStage.HighPower)) : _mandatoryStages)
            {
                if (!_singlePaModels.AreRequiredFilesAvailable(stage))
                {
                    AudioServiceLogger.Instance.LogMessage(
                        $"{stage} stage files for assistant: {_assistant.Acronym} not available.",
                        System.Diagnostics.EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    return false;
                }
            }

            return true;
        }

        protected bool VerifyMultiPaModelsAreSupported(PersonalAssistant _assistant,
            Dictionary<ConfigurationStage, IMultiPaModelsExplorer> _multiPaModels)
        {
            // A null or empty dictionary counts as unsupported, so at least one stage explorer is
            // needed, and every explorer must report the assistant's models.
            if (_multiPaModels == null || _multiPaModels.Count == 0 ||
                !_multiPaModels.Values.All(models => models.AreMultiPaModelsAvailable(_assistant)))
            {
                AudioServiceLogger.Instance.LogMessage("MultiPa models for assistant: " + _assistant.Acronym + " not found.",
                    System.Diagnostics.EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return false;
            }

            return true;
        }
    }
}
