using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;
using MiteRia.StorageControl;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    /// <summary>
    /// Factory class for IPpConfigurationsControl based class.
    /// </summary>
    public class PpConfigurationsControlFactory : IPpConfigurationsControlFactory
    {
        /// <summary>
        /// Creates configurations control class based on registry parameters.
        /// </summary>
        /// <param name="_registryController">Interface for accessing registry path.</param>
        /// <param name="_storageProvidersManager">Storage providers manager, used in case of legacy configurations to create storage from path.</param>
        /// <returns>Components configurations control interface pointing to IEntryConfigurationControl based class.</returns>
        public IPpConfigurationsControl Create(IAudioRegistryController _registryController, IStorageProvidersManager _storageProvidersManager)
        {
            // Use last path indicated by clients to SpeechIpApi API as default. 
            string xmlMultiPaFileName = _registryController.GetSpeechIpApiMultiPaConfigurationFile();
            // Both the file name and the base path must be set; with either one missing the
            // registry-driven choices below are used instead.
            string speechIpApiMultiPaBasePath = _registryController.GetSpeechIpApiMultiPaBasePath();
            if (!string.IsNullOrEmpty(xmlMultiPaFileName) && !string.IsNullOrEmpty(speechIpApiMultiPaBasePath))
            {
                // The file name is resolved relative to the base path by the storage provider.
                return new PpConfigurationsControl(new ImmutableStorageProvider(speechIpApiMultiPaBasePath, "SpeechIpApiMultiPaBasePath"), xmlMultiPaFileName);
            }

            bool requireDefaultConfiguration = false;
            // Called only for its ref flag; the returned library name is not used here.
            _registryController.GetPpDllName(ref requireDefaultConfiguration);
            string configFilePath = _registryController.GetPpDllConfigurationFilePath();

            // The service's Cfg folder is the root for both remaining branches.
            ImmutableStorageProvider immutableStorageProvider = new ImmutableStorageProvider(_storageProvidersManager.GetImmutableStorageProvider(ImmutableDirType.Service).GetFileFullPath("Cfg"), "Service_Cfg");

            // The flag alone is not enough: an explicit configuration path in the registry takes
            // precedence and leads to the legacy control.
            if (requireDefaultConfiguration && string.IsNullOrEmpty(configFilePath))
            {
                // If no new path has been indicated in registry for configuration, but RequireDefaultConfigFile flag has been set
                // use new default configuration control object.
                return new DefaultConfigurationsControl_v2(immutableStorageProvider, StageType.ThirdStage);
            }

            // Reached when no base path setup applies and either the flag is off or a
            // configuration path was given.
            return new LegacyConfigurationsControl(immutableStorageProvider, _registryController);
        }
    }
}
