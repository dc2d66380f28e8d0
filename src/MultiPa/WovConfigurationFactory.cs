/*
 * Builds the WoV configuration the service starts with. It copies the control's current
 * configuration and, when writable storage exists, points the copy at a configuration file and a
 * user models directory there and loads the stored values over it. The copy is then composed with
 * UpdateConfiguration; a failure there is only logged, so the caller always gets a configuration
 * back.
 */
namespace MiteRia.MultiPa
{
    using System.IO;
    using MiteRia.Controllers;
    using MiteRia.Logger;
    using MiteRia.StorageControl;

    /// <summary>
    /// Creates the WoV configuration the service starts with: the control's configuration, stored
    /// in and loaded from the writable storage, with the user models it keeps there.
    /// </summary>
    public class WovConfigurationFactory
    {
        public const string ConfigurationFileName = "WovConfiguration.xml";
        public const string UserModelsDirectoryName = "UserModels";

        private readonly IControl m_control;
        private readonly IStorageProvidersManager m_storageProvidersManager;

        public WovConfigurationFactory(IControl _control, IStorageProvidersManager _storageProvidersManager)
        {
            m_control = _control;
            m_storageProvidersManager = _storageProvidersManager;
        }

        public IWovConfiguration Create()
        {
            // Working on a copy leaves the control's own configuration unchanged until the caller
            // puts the result in use; the cast throws if Copy returns any other IWovConfiguration
            // type.
            var configuration = (WovConfiguration)m_control.GetWovConfiguration().Copy();
            var storage = m_storageProvidersManager.GetMutableStorageProvider();
            // Without writable storage the paths stay as copied and nothing is loaded from disk.
            if (storage != null)
            {
                configuration.StorageFilePath = storage.GetFileFullPath(ConfigurationFileName);
                configuration.ModelsStorePath = storage.GetFileFullPath(UserModelsDirectoryName);
                // CreateDirectory does nothing when the directory already exists, so this is
                // harmless on every start.
                Directory.CreateDirectory(configuration.ModelsStorePath);
                configuration.Deserialize();
            }

            if (!configuration.UpdateConfiguration())
            {
                AudioServiceLogger.Instance.LogWarningMessage("Stored WoV configuration could not be composed in full.", ServiceLogComponentsMask.AudioService);
            }

            return configuration;
        }
    }
}
