/*
 * Declares a lookup that returns the ACA detector DLL's installation directory.
 */
namespace MiteRia.Aca.DataTypes
{
    public interface IAcaFeatureRegistryController
    {
        string GetAcaDetectorDllInstallationDir();
    }
}
