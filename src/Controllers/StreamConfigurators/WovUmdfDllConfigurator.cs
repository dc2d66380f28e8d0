/*
 * Runs the second-stage WOV setup on devices that are not low-power capable. Both the WOV config
 * and the pre-processing payload go through the farfield client. Before the base class sends the
 * shared pre-processing header, this class fills it with sample rate, channel counts and a dump
 * flag.
 */
using System;
using System.Collections.Generic;
using MiteRia.ControlModuleWrapper;
using MiteRia.ControlModuleWrapper.Farfield;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.DataTypes;
using MiteRia.MultiPa;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class WovUmdfDllConfigurator : WovDetectionVerificationConfigurator
    {
        private IFarfieldClient m_farfieldClient;

        public WovUmdfDllConfigurator(Func<IWovConfiguration> _wovConfiguration, IControl _control, IAudioRegistryController _registryController, IFarfieldClient _farfieldClient, IPpDllController _ppDllController) : base(_wovConfiguration, _control, _registryController, _ppDllController)
        {
            this.m_farfieldClient = _farfieldClient;
            // Set once here; the 16000 sample rate stays in the header for every later run.
            this.m_ppConfigHeader.SamplesPerSecond = 16000U;
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            return base.IsRequired(_deviceConfiguration, _mode, _phase) && !_deviceConfiguration.DeviceInfo.IsLpCapable;
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            // Channel counts are refreshed on every run before the base method. The header then
            // matches the current device when UpdatePpConfiguration sends it.
            this.m_ppConfigHeader.NumberOfChannels = (short)_deviceConfiguration.ChannelsCount;
            this.m_ppConfigHeader.NumberOfRefChannels = (short)_deviceConfiguration.RefChannelsCount;
            return base.ConfigurationMethod(_deviceConfiguration);
        }

        protected override void ConfigureWov(byte[] _wovConfig)
        {
            // Any nonzero status throws, which the base UpdateWovConfiguration turns into false.
            this.ValidateStatus(this.m_farfieldClient.UpdateWovConfiguration(_wovConfig));
        }

        protected override void ConfigurePreProcessing(List<byte> _ppConfig)
        {
            // Bit 0 of Flags follows the registry on every call: set when DV file dump is enabled,
            // cleared otherwise. Other bits are kept.
            if (this.m_registryController.GetDvFileDumpEnable())
            {
                this.m_ppConfigHeader.Flags |= 1;
            }
            else
            {
                this.m_ppConfigHeader.Flags &= 254;
            }
            ulong num = this.m_farfieldClient.UpdatePpConfiguration(this.m_ppConfigHeader, _ppConfig.ToArray());
            // Only bit 0x80000000 marks failure; other nonzero statuses are accepted.
            // ConfigureWov, by contrast, rejects any nonzero value.
            if ((num & 2147483648UL) != 0UL)
            {
                throw new Exception(string.Format("Failed to configure preprocessing. Error code: 0x{0:X}", num));
            }
        }

        private void ValidateStatus(ulong _status)
        {
            if (_status != 0UL)
            {
                throw new Exception(string.Format("Error code: 0x{0:X}", _status));
            }
        }

        /// <summary>
        /// Always on, so the base method always attempts the WOV update.
        /// </summary>
        protected override bool EnableSecondStage()
        {
            return true;
        }
    }
}
