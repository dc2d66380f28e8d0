/*
 * Drives the two-part second-stage setup for wake-on-voice. First, every high-power multi-channel
 * WOV config is stamped with beam count, channel count and log settings, serialized, and sent as
 * one byte array through ConfigureWov. Then a pre-processing payload is sent through
 * ConfigurePreProcessing together with the shared m_ppConfigHeader. The payload is built from the
 * mic array geometry and a configuration file. Subclasses decide whether the second stage is
 * enabled and where both payloads go, and they may fill header fields before calling
 * ConfigurationMethod.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MiteRia.ControlModuleWrapper;
using MiteRia.ControlModuleWrapper.Farfield;
using MiteRia.ControlModuleWrapper.MultiChannelWovConfig;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.MultiPa;
using MiteRia.Proxy;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public abstract class WovDetectionVerificationConfigurator : StreamConfigurator
    {
        /// <summary>
        /// Invoked on every run, so each pass reads the current WOV configuration instead of one
        /// captured at construction.
        /// </summary>
        protected Func<IWovConfiguration> m_wovConfiguration;

        protected IControl m_control;

        protected IAudioRegistryController m_registryController;

        protected IPpDllController m_ppDllController;

        /// <summary>
        /// Kept across runs. Fields set by a subclass constructor or before
        /// base.ConfigurationMethod stay in place and are sent with every pre-processing update.
        /// </summary>
        protected DvPpConfig m_ppConfigHeader;

        public WovDetectionVerificationConfigurator(Func<IWovConfiguration> _wovConfiguration, IControl _control, IAudioRegistryController _registryController, IPpDllController _ppDllController) : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.WovConfigurationUpdate | ConfigurationPhase.PostStreamCreation)
        {
            this.m_wovConfiguration = _wovConfiguration;
            this.m_control = _control;
            this.m_registryController = _registryController;
            this.m_ppDllController = _ppDllController;
            this.m_ppConfigHeader = default(DvPpConfig);
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            bool result;
            // The short-circuit order matters. When the second stage is off, nothing is sent. When
            // the WOV update fails, pre-processing is not sent and the result is false.
            if (this.EnableSecondStage() && this.UpdateWovConfiguration(_deviceConfiguration))
            {
                // ContainerSize is narrowed to a byte.
                this.m_ppConfigHeader.ContainerSize = (byte)_deviceConfiguration.ContainerSize;
                this.UpdatePpConfiguration(_deviceConfiguration);
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // Rethrows, so errors from the pre-processing part, such as a missing configuration
            // file, leave Configure as exceptions.
            throw _ex;
        }

        protected bool UpdateWovConfiguration(KsStatus _deviceConfiguration)
        {
            bool result;
            try
            {
                ushort logLevel = (ushort)this.m_registryController.GetWovLogLevel();
                ushort logComponentMask = (ushort)this.m_registryController.GetWovLogComponentMask();
                // Computed once and applied as the beam count of every high-power config.
                uint channelsCountForWov = this.GetChannelsCountForWov(_deviceConfiguration);
                List<byte> payload = new List<byte>();
                // Each config is serialized in list order and its bytes appended. ConfigureWov
                // therefore receives one concatenated payload covering all of them.
                List<IMultiChannelWovConfig> highPowerConfigs = this.m_wovConfiguration.Invoke().GetStageConfigurationObject(ConfigurationStage.HighPower) as List<IMultiChannelWovConfig>;
                for (int i = 0; i < highPowerConfigs.Count; i++)
                {
                    IMultiChannelWovConfig multiChannelWovConfig = highPowerConfigs[i];
                    multiChannelWovConfig.SetBeamsCount((byte)channelsCountForWov);
                    multiChannelWovConfig.SetChannelsCount((byte)_deviceConfiguration.ChannelsCount);
                    multiChannelWovConfig.SetLogLevel(logLevel);
                    multiChannelWovConfig.SetLogComponentMask(logComponentMask);
                    AudioServiceLogger.Instance.LogInfoMessage(string.Format("WOV UMDF {0} Configuration:{1}{2}", multiChannelWovConfig.Type, Environment.NewLine, multiChannelWovConfig.ToString()), ServiceLogComponentsMask.WovConfiguration);
                    byte[] collection = null;
                    this.SerializeData(multiChannelWovConfig, ref collection);
                    payload.AddRange(collection);
                }
                this.ConfigureWov(payload.ToArray());
                result = true;
            }
            catch (Exception ex)
            {
                // Any failure in this block is logged as a warning and turned into false instead
                // of an exception. This includes a serialization error or a failure inside
                // ConfigureWov.
                AudioServiceLogger.Instance.LogWarningMessage(string.Format("Unable to perform WOV UMDF configuration.{0}{1}", Environment.NewLine, ex), ServiceLogComponentsMask.AudioService);
                result = false;
            }
            return result;
        }

        protected void UpdatePpConfiguration(KsStatus _deviceConfiguration)
        {
            bool isDefault = false;
            List<byte> payload = new List<byte>();
            DvMicArrayGeometry dvMicArrayGeometry = new DvMicArrayGeometry();
            string configFilePath;
            // GetMicArray fills the geometry struct in place. When it returns false, the payload
            // stays empty.
            if (this.m_control.GetMicArray(ref dvMicArrayGeometry.Geometry))
            {
                configFilePath = this.m_ppDllController.GetSecondStagePpDllConfigurationFilePath((int)_deviceConfiguration.ChannelsCount, ref isDefault);
                AudioServiceLogger.Instance.LogInfoMessage("Setting UMDF dll pre processing config from file: " + configFilePath, ServiceLogComponentsMask.AudioService);
                if (!System.IO.File.Exists(configFilePath))
                {
                    // A missing file throws, and through the rethrowing ExceptionHandler this
                    // leaves Configure as an exception.
                    throw new System.IO.FileNotFoundException("Configuration file not found.");
                }
                // The geometry bytes go first and the file contents after them. The registry can
                // suppress the geometry, leaving only the file contents.
                if (!this.m_registryController.GetDoNotUpdateMicArrayGeo())
                {
                    payload.AddRange(dvMicArrayGeometry.ToByteArray());
                }
                payload.AddRange(System.IO.File.ReadAllBytes(configFilePath));
            }
            else
            {
                // An empty payload is still sent, with HavePp false, so pre-processing is set up
                // as absent.
                AudioServiceLogger.Instance.LogInfoMessage("Non array micropnone type - sending empty pp configuration.", ServiceLogComponentsMask.AudioService);
            }
            // HavePp is true only when the payload has at least one byte.
            this.m_ppConfigHeader.HavePp = (payload != null && payload.Count != 0);
            this.ConfigurePreProcessing(payload);
        }

        protected abstract void ConfigureWov(byte[] _wovConfig);

        protected virtual uint GetChannelsCountForWov(KsStatus _deviceConfiguration)
        {
            int channelsCount = (int)_deviceConfiguration.ChannelsCount;
            bool isDefault = false;
            // Called only for its isDefault output. When the pp dll configuration is the default
            // one, WOV runs on a single beam.
            this.m_ppDllController.GetSecondStagePpDllConfigurationFilePath((int)_deviceConfiguration.ChannelsCount, ref isDefault);
            uint result;
            if (isDefault)
            {
                channelsCount = 1;
            }
            else if (!_deviceConfiguration.DeviceInfo.IsIntegratedArray)
            {
                channelsCount = (int)_deviceConfiguration.ChannelsCount;
            }
            else
            {
                INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY micArrayGeometry = default(INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY);
                this.m_control.GetMicArray(ref micArrayGeometry);
                AudioServiceLogger.Instance.LogMessage(string.Format("Mic array type: {0}", (MicArrayType)micArrayGeometry.usMicArrayType), EventLogEntryType.SuccessAudit, ServiceLogComponentsMask.AudioService);
                // Every mic array type except 2 loses one channel. Example: an integrated array
                // with 4 channels of another type gives 3 beams.
                if (micArrayGeometry.usMicArrayType != 2)
                {
                    channelsCount--;
                }
            }
            // The count is clamped to at least 1. Example: an integrated array with one channel
            // and a type other than 2 reaches 0 here and is raised to 1.
            if (channelsCount >= 1)
            {
                result = (uint)channelsCount;
            }
            else
            {
                result = 1U;
            }
            return result;
        }

        protected virtual void SerializeData(IMultiChannelWovConfig _wovConfig, ref byte[] _data)
        {
            _data = null;
            MultiChannelWovStatusCode multiChannelWovStatusCode = this.m_control.GetMultiChannelWovConfigSerializer().Serialize(_wovConfig, ref _data);
            // Any status other than Ok throws, which UpdateWovConfiguration catches and turns into
            // false.
            if (multiChannelWovStatusCode != MultiChannelWovStatusCode.Ok)
            {
                throw new Exception(string.Format("Failed to serialize multi channel wov configuation. Result: {0}", multiChannelWovStatusCode));
            }
        }

        protected abstract void ConfigurePreProcessing(List<byte> _ppConfig);

        protected abstract bool EnableSecondStage();
    }
}
