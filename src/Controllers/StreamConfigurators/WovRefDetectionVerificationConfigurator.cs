/*
 * Sends the reference-channel WOV configuration. It takes the second high-power multi-channel WOV
 * config from the control's WOV configuration and sets its beam count to the reference channel
 * count, along with channel count and log settings. It then serializes that config and passes the
 * bytes to the subclass's ConfigureWov. It runs after stream creation and on every WOV
 * configuration update unless the registry opts out. Any failure is logged as a warning instead of
 * being rethrown.
 */
using System;
using System.Collections.Generic;
using MiteRia.ControlModuleWrapper;
using MiteRia.ControlModuleWrapper.MultiChannelWovConfig;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.MultiPa;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public abstract class WovRefDetectionVerificationConfigurator : StreamConfigurator
    {
        private IControl m_control;

        private IAudioRegistryController m_registryController;

        public WovRefDetectionVerificationConfigurator(IControl _control, IAudioRegistryController _registryController) : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.WovConfigurationUpdate | ConfigurationPhase.PostStreamCreation)
        {
            this.m_control = _control;
            this.m_registryController = _registryController;
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            // The registry opt-out is read only when the base checks pass.
            return base.IsRequired(_deviceConfiguration, _mode, _phase) && !this.m_registryController.GetDoNotConfigureWovOnReference();
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Attempting to configure WOV on reference.", ServiceLogComponentsMask.WovConfiguration);
            List<byte> payload = new List<byte>();
            // The configuration is fetched from m_control on each run.
            List<IMultiChannelWovConfig> highPowerConfigs = this.m_control.GetWovConfiguration().GetStageConfigurationObject(ConfigurationStage.HighPower) as List<IMultiChannelWovConfig>;
            bool result;
            // Fewer than two configs means there is no entry at index 1. The method returns false
            // without sending anything, and the configurator stays unconfigured.
            if (highPowerConfigs.Count < 2)
            {
                AudioServiceLogger.Instance.LogWarningMessage("WOV UMDF REF - AEC configuration not available - skipping configuration.", ServiceLogComponentsMask.WovConfiguration);
                result = false;
            }
            else
            {
                IMultiChannelWovConfig multiChannelWovConfig = highPowerConfigs[1];
                // Beams come from RefChannelsCount, while the channel count is the device's full
                // ChannelsCount. Both are narrowed to byte.
                multiChannelWovConfig.SetBeamsCount((byte)_deviceConfiguration.RefChannelsCount);
                multiChannelWovConfig.SetChannelsCount((byte)_deviceConfiguration.ChannelsCount);
                multiChannelWovConfig.SetLogLevel((ushort)this.m_registryController.GetWovLogLevel());
                multiChannelWovConfig.SetLogComponentMask((ushort)this.m_registryController.GetWovLogComponentMask());
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("WOV UMDF REF {0} Configuration:{1}{2}", multiChannelWovConfig.Type, Environment.NewLine, multiChannelWovConfig.ToString()), ServiceLogComponentsMask.WovConfiguration);
                byte[] collection = null;
                this.SerializeData(multiChannelWovConfig, ref collection);
                payload.AddRange(collection);
                // Only the single config at index 1 is sent; other entries in the list are left
                // out.
                this.ConfigureWov(payload.ToArray());
                result = true;
            }
            return result;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // Logged, not rethrown, so Configure returns normally and the configured flag keeps
            // its previous value.
            AudioServiceLogger.Instance.LogWarningMessage("Unable to configure WOV on reference:" + Environment.NewLine + _ex.ToString(), ServiceLogComponentsMask.WovConfiguration);
        }

        protected virtual void SerializeData(IMultiChannelWovConfig _wovConfig, ref byte[] _data)
        {
            _data = null;
            // A status other than Ok throws, and the exception reaches ExceptionHandler through
            // Configure.
            MultiChannelWovStatusCode multiChannelWovStatusCode = this.m_control.GetMultiChannelWovConfigSerializer().Serialize(_wovConfig, ref _data);
            if (multiChannelWovStatusCode != MultiChannelWovStatusCode.Ok)
            {
                throw new Exception(string.Format("Failed to serialize multi channel wov configuation. Result: {0}", multiChannelWovStatusCode));
            }
        }

        protected abstract void ConfigureWov(byte[] _data);
    }
}
