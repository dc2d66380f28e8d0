/*
 * Get-only holder pairing a preprocessing DLL path with its configuration bytes and an optional
 * configuration file path, which defaults to an empty string.
 */
namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    public class PpConfiguration
    {
        public byte[] DllConfiguration { get; }
        public string DllPath { get; }
        public string ConfigPath { get; }

        public PpConfiguration(string _dllPath, byte[] _dllConfiguration, string _configPath = "")
        {
            DllConfiguration = _dllConfiguration;
            DllPath = _dllPath;
            ConfigPath = _configPath;
        }
    }
}
