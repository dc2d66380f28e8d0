/*
 * Returns the current configuration and tells whether it has changed.
 */
namespace MiteRia.Feature.ClientLayer.Configuration
{
    public interface IConfigController<TConfig>
    {
        TConfig GetConfig();

        bool HasConfigChanged();
    }
}
