/*
 * Applies one configuration to a module and reports success as a bool.
 */
namespace MiteRia.Feature.ModuleLayer
{
    public interface IModuleController<TConfig>
    {
        bool Configure(TConfig _config);
    }
}
