/*
 * Configures the mic selector on low-power-capable devices in the post-stream-creation phase. It
 * reads a file whose path comes from the registry controller and sends its bytes over IOCTL,
 * unchanged, as the FEATURE_MICSELECTOR big parameter with index 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class AdvancedMicSelectorConfigurator : LpalStreamConfigurator
    {
        private IAudioRegistryController m_registryController;

        private IIntelIOCTLControl m_ioctlControl;

        public AdvancedMicSelectorConfigurator(IAudioRegistryController _registryController, IIntelIOCTLControl _ioctlControl) : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.PostStreamCreation)
        {
            this.m_registryController = _registryController;
            this.m_ioctlControl = _ioctlControl;
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            string micselConfigPath = this.m_registryController.GetMicselConfigPath();
            bool result;
            // An empty path or a missing file returns false without logging. The configurator then
            // stays unconfigured, so it is offered again on the next post-stream-creation pass.
            if (micselConfigPath == string.Empty || !File.Exists(micselConfigPath))
            {
                result = false;
            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage("Loading MicSelConfiguration from file: " + micselConfigPath, ServiceLogComponentsMask.AudioService);
                // The whole file is loaded into memory and sent as one blob.
                byte[] blob = File.ReadAllBytes(micselConfigPath);
                this.m_ioctlControl.SetBigParameter(IOCTL_FEATURE.FEATURE_MICSELECTOR, 0U, blob);
                result = true;
            }
            return result;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // Failures are only logged, not rethrown, so Configure returns normally and the
            // configured flag keeps its earlier value.
            AudioServiceLogger.Instance.LogMessage(string.Format("Unable to configure mic selector module.\n{0}", _ex), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
        }
    }
}
