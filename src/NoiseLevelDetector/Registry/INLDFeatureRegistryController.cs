/*
 * Supplies three detector settings: two ushort values, one uint.
 */
namespace MiteRia.NoiseLevelDetector.Registry
{
    public interface INLDFeatureRegistryController
    {
        ushort GetNLDThresholdMinInterval();

        uint GetNLDInterval();

        ushort GetNLDMeasurePeriod();
    }
}
