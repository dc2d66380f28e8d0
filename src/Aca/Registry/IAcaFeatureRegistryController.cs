/*
 * Supplies the directory that holds the installed detector libraries.
 */
namespace MiteRia.Aca.Registry
{
    public interface IAcaFeatureRegistryController
    {
        string GetAcaDetectorDllInstallationDir();
    }
}
