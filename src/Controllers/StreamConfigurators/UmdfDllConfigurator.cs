/*
 * Runs the detection-verification flow through a far-field client for devices that are not
 * LP-capable. The constructor fixes the pre-processing header's sample rate at 16000, and
 * Configure fills in channel counts before the base flow sends the header. The overrides forward
 * the WOV bytes, and the header plus pre-processing bytes, to the client, throwing on error
 * statuses.
 */
using System;
using System.Collections.Generic;

using MiteRia.ControlModuleWrapper;
using MiteRia.ControlModuleWrapper.Farfield;
using MiteRia.ControlModuleWrapper.WovControl;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.DataTypes;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class UmdfDllConfigurator : DetectionVerificationConfigurator
    {
        private IFarfieldClient m_farfieldClient;

        public UmdfDllConfigurator(
            ModelsControl _modelsControl,
            IIntelWovControl _control,
            IAudioRegistryController _registryController,
            IFarfieldClient _farfieldClient,
            IPpDllController _ppDllController)
            : base(_modelsControl, _control, _registryController, _ppDllController)
        {
            m_farfieldClient = _farfieldClient;
            m_ppConfigHeader.SamplesPerSecond = 16000;
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode)
        {
            return base.IsRequired(_deviceConfiguration, _mode)
                && !_deviceConfiguration.DeviceInfo.IsLpCapable;
        }

        public override void Configure(KsStatus _deviceConfiguration)
        {
            // Must come before base.Configure, because ConfigurePreProcessing sends this header
            // during that call.
            m_ppConfigHeader.NumberOfChannels = (Int16)_deviceConfiguration.ChannelsCount;
            m_ppConfigHeader.NumberOfRefChannels = (Int16)_deviceConfiguration.RefChannelsCount;
            base.Configure(_deviceConfiguration);
        }

        protected override void ConfigureWov(byte[] _wovConfig)
        {
            // Any nonzero status throws; the base UpdateWovConfiguration catches it, logs it and
            // skips pre-processing.
            ValidateStatus(m_farfieldClient.UpdateWovConfiguration(_wovConfig));
        }

        protected override void ConfigurePreProcessing(List<byte> _ppConfig)
        {
            // Bit 0 of Flags follows the registry's DV file dump setting: it is set when enabled,
            // and the mask 254 clears it otherwise.
            if (m_registryController.GetDvFileDumpEnable())
            {
                m_ppConfigHeader.Flags |= 1;
            }
            else
            {
                m_ppConfigHeader.Flags &= 254;
            }

            UInt64 status = m_farfieldClient.UpdatePpConfiguration(m_ppConfigHeader, _ppConfig.ToArray());
            // Only bit 31 marks failure here, unlike ValidateStatus: 0x1 passes, 0x80000005
            // throws.
            if ((status & 0x80000000) != 0)
            {
                throw new Exception(String.Format("Failed to configure preprocessing. Wrror code: 0x{0:X}", status));
            }
        }

        private void ValidateStatus(UInt64 _status)
        {
            if (_status != 0)
            {
                throw new Exception(String.Format("Error code: 0x{0:X}", _status));
            }
        }

        /// <summary>
        /// This configurator always runs the second stage.
        /// </summary>
        protected override bool EnableSecondStage()
        {
            return true;
        }
    }
}
