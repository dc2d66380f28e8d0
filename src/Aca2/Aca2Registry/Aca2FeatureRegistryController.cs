/*
 * Looks up the path of the Aca2 configuration DLL in the registry. It reads through the core
 * controller's IOCTL registry reader, under the detector subkey named in Aca2RegistryNodes.
 */
using System;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.Core.Controllers.RegistryControl;

namespace MiteRia.Aca2.Aca2Registry
{ 
    public class Aca2FeatureRegistryController : IAca2FeatureRegistryController
    {
        private IRegistryReader m_ioctlRegistryReader;

        public Aca2FeatureRegistryController(ICoreRegistryController _coreRegistryController)
        {
            m_ioctlRegistryReader = _coreRegistryController.IoctlRegistryReader;
        }

        public string GetAca2ConfigDllPath()
        {
            var detConfigPath = m_ioctlRegistryReader.GetRegistryKeyPathValue(Aca2RegistryNodes.Aca2ConfigDllKeyName,
                string.Empty,
                Aca2RegistryNodes.AcaDetectorSubkeyPath);

            // The empty string is the default handed to the reader, so a missing value and an
            // empty one both throw.
            if (detConfigPath == string.Empty)
            {
                throw new InvalidOperationException("Aca2 config dll path not found.");
            }

            return detConfigPath;
        }
    }
}
