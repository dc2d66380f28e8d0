/*
 * Subscription strategy that requires both multi-PA and single-PA models. The languages offered
 * are those in both lists, without duplicates, and the list is empty if either input is null.
 */
using System.Collections.Generic;
using System.Linq;
using MiteRia.Logger;

namespace MiteRia.MultiPa.Strategies
{
    public class EnforceMultiPaStrategy : PaSubscribeStrategy
    {
        public override IEnumerable<uint> GetSupportedLanguages(IEnumerable<uint> _multiPaLanguages, IEnumerable<uint> _singlePaLanguages)
        {
            if (_multiPaLanguages!=null && _singlePaLanguages!=null)
                return  _multiPaLanguages.Intersect(_singlePaLanguages);

            return new List<uint>();
        }

        public override bool IsPaSupported(PersonalAssistant _assistant, string _language, IWovModelsController _wovModelsController,
            List<DataTypes.ConfigurationStage> _mandatoryStages,
            Dictionary<DataTypes.ConfigurationStage, IMultiPaModelsExplorer> _multiPaModels,
            out ISinglePaModelsExplorer _singlePaModels)
        {
            // Assigned first because the && below may skip the single-PA check, the only other
            // place the out value is set; a failed multi-PA check returns false with
            // _singlePaModels null.
            _singlePaModels = null;
            return
                VerifyMultiPaModelsAreSupported(_assistant, _multiPaModels) && 
                VerifySingleModelsAreSupported(_assistant, _language, _wovModelsController, _mandatoryStages,
                    out _singlePaModels);
        }
    }
}
