/*
 * Subscription strategy that accepts an assistant when its single-PA models are complete. The
 * multi-PA check runs only for its error log, and its result is discarded. The supported languages
 * are the single-PA list alone, or an empty list when that is null.
 */
using System.Collections.Generic;
using MiteRia.Logger;

namespace MiteRia.MultiPa.Strategies
{
    public class AllowSinglePaStrategy : PaSubscribeStrategy
    {
        public override IEnumerable<uint> GetSupportedLanguages(IEnumerable<uint> _multiPaLanguages, IEnumerable<uint> _singlePaLanguages)
        {
            return _singlePaLanguages ?? new List<uint>();
        }

        public override bool IsPaSupported(PersonalAssistant _assistant, string _language,
            IWovModelsController _wovModelsController, List<DataTypes.ConfigurationStage> _mandatoryStages,
            Dictionary<DataTypes.ConfigurationStage, IMultiPaModelsExplorer> _multiPaModels,
            out ISinglePaModelsExplorer _singlePaModels)
        {
            VerifyMultiPaModelsAreSupported(_assistant, _multiPaModels);
            return VerifySingleModelsAreSupported(_assistant, _language, _wovModelsController, _mandatoryStages,
                out _singlePaModels);
        }
    }
}
