/*
 * Holds the Aca2 registry names: the config DLL value name and the detector subkey path built from
 * the module GUID.
 */
using MiteRia.Aca2;

namespace MiteRia.Aca2.Aca2Registry
{
    public class Aca2RegistryNodes
    {
        private const string DetectorsSubkeyName = "Detectors";
        public const string Aca2ConfigDllKeyName = "DetConfigDllPath";

        /// <summary>
        /// The B format wraps the GUID in braces, giving Detectors\{...}.
        /// </summary>
        public static string AcaDetectorSubkeyPath { get; } = $@"{DetectorsSubkeyName}\{Aca2Constants.AcaModuleGuid:B}";
    }
}
