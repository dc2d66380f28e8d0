/*
 * Declares a lookup that returns the ACA2 configuration library path as a string.
 */
namespace MiteRia.Aca2.Aca2Registry
{
    public interface IAca2FeatureRegistryController
    {
        string GetAca2ConfigDllPath();
    }
}
