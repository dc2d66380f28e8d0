/*
 * Keeps the NLD configuration. It reads the current config, observes configs added or removed per
 * client id, and validates threshold lists on register and unregister.
 */
namespace MiteRia.NoiseLevelDetector.Configuration
{
    using MiteRia.Feature.ClientLayer.Configuration;
    using System.Collections.Generic;

    public interface INLDConfigController : IConfigController<NLDConfig>, IConfigObserver<ulong, NLDConfig>
    {
        /// <summary>
        /// Results are filled by reference and the filtered config is written out, with the bool
        /// telling whether validation passed.
        /// </summary>
        bool ValidateAndFilter(ulong _clientId,
            List<NoiseLevelDetectorThreshold> _thresholds,
            ref NoiseLevelDetectorResultsList _results,
            out NLDConfig _validConfig);

        bool UnregisterValidateAndFilter(ulong _clientId,
            List<NoiseLevelDetectorThreshold> _thresholds,
            ref NoiseLevelDetectorResultsList _results,
            out NLDConfig _validConfig);  
    }
}
