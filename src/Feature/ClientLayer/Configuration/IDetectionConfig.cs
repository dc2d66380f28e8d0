/*
 * Registers and unregisters configurations of one type and returns a configuration of that type.
 */
namespace MiteRia.Feature.ClientLayer.Configuration
{
    public interface IDetectionConfig<TConfig>
    {
        void RegisterConfig(TConfig _config);

        void UnregisterConfig(TConfig _config);

        TConfig GetConfig();
    }
}
