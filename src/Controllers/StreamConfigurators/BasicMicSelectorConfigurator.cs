/*
 * Configures the mic selector on low-power-capable devices with an integrated mic array. It builds
 * a one-hot coefficient list that keeps only the channel number read from the registry controller.
 * KblMicSelBlobComposer turns the list into bytes, which go over IOCTL as the FEATURE_MICSELECTOR
 * big parameter with index 0. A missing or out-of-range channel number leaves the configurator
 * unconfigured, so it is tried again on the next post-stream-creation pass.
 */
using System;
using System.Diagnostics;
using System.Linq;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Misc;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class BasicMicSelectorConfigurator : LpalStreamConfigurator
    {
        private IAudioRegistryController m_registryController;

        private IIntelIOCTLControl m_ioctlControl;

        private IMicSelBlobComposer m_micSelBlobComposer;

        public BasicMicSelectorConfigurator(IAudioRegistryController _registryController, IIntelIOCTLControl _ioctlControl) : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.PostStreamCreation)
        {
            this.m_registryController = _registryController;
            this.m_ioctlControl = _ioctlControl;
            // The composer is built here, not passed in, so every instance uses
            // KblMicSelBlobComposer.
            this.m_micSelBlobComposer = new KblMicSelBlobComposer();
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            // The integrated-array test runs first, so for other devices the base checks,
            // including the already-configured log message, are never reached.
            return _deviceConfiguration.DeviceInfo.IsIntegratedArray && base.IsRequired(_deviceConfiguration, _mode, _phase);
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            int wovChannelNumber = this.m_registryController.GetWovChannelNumber();
            bool result;
            // -1 means no channel has been set, and the method returns false without logging.
            if (wovChannelNumber == -1)
            {
                result = false;
            }
            else if (wovChannelNumber >= (long)((ulong)_deviceConfiguration.ChannelsCount))
            {
                AudioServiceLogger.Instance.LogMessage(string.Format("Provided channel number override configuration: {0}", wovChannelNumber) + string.Format(" does not match current configuration: {0}", _deviceConfiguration.ChannelsCount), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                result = false;
            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("WOV FW Mic channel selected for MicSel: {0}.", wovChannelNumber), ServiceLogComponentsMask.AudioService);
                // The list has one entry per device channel, all zero except the selected one.
                // Example: with 4 channels and channel 2 selected, the coefficients are [0, 0, 1,
                // 0].
                System.Collections.Generic.List<double> _micSelCoefficients = Enumerable.ToList<double>(Enumerable.Repeat<double>(0.0, (int)_deviceConfiguration.ChannelsCount));
                _micSelCoefficients[wovChannelNumber] = 1.0;
                byte[] blob = this.m_micSelBlobComposer.GetBlob(_micSelCoefficients);
                this.m_ioctlControl.SetBigParameter(IOCTL_FEATURE.FEATURE_MICSELECTOR, 0U, blob);
                result = true;
            }
            return result;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // Failures are logged, not rethrown, and the configured flag keeps its earlier value.
            AudioServiceLogger.Instance.LogMessage(string.Format("Unable to configure mic selector module.\n{0}", _ex), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
        }
    }
}
