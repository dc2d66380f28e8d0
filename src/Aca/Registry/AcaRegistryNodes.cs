using MiteRia.Controllers.RegistryControllers;
using MiteRia.Core.Controllers.RegistryControl;

namespace MiteRia.Aca.Registry
{
    /// <summary>
    /// A class used for accessing the registry keys.
    /// </summary>
    public class AcaRegistryNodes
    {
        /// <summary>
        /// Aca detector dll path value name in registry.
        /// </summary>
        public const string DetectorDllPathName = "AcaDetectorDllPath";
    }

    /// <summary>
    /// A class used for accessing registry keys related to aca.
    /// </summary>
    public class AcaFeatureRegistryController : IAcaFeatureRegistryController
    {
        /// <summary>
        /// Core Registry Manager
        /// </summary>
        private ICoreRegistryController m_coreRegistryController;

        /// <summary>
        /// Ioctl Registry Reader
        /// </summary>
        private IRegistryReader m_ioctlRegistryReader;

        /// <summary>
        /// Constructor for the AcaFeatureRegistryController class.
        /// </summary>
        /// <param name="_coreRegistryController">Core registry manager</param>
        public AcaFeatureRegistryController(ICoreRegistryController _coreRegistryController)
        {
            m_coreRegistryController = _coreRegistryController;
            m_ioctlRegistryReader = m_coreRegistryController.IoctlRegistryReader;
        }

        /// <summary>
        /// Gets AcaDetector path to dll from service registry.
        /// </summary>
        /// <returns>Path to Aca detector Dll.</returns>
        public string GetAcaDetectorDllInstallationDir()
        {
            // An empty string is returned when the value is absent, so callers must treat empty as
            // "no path configured".
            return m_ioctlRegistryReader.GetRegistryKeyValue<string>(AcaRegistryNodes.DetectorDllPathName, "");
        }
    }
}
