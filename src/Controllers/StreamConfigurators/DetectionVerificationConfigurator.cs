/*
 * Builds and sends a second-stage detection-verification setup in two steps: a serialized
 * multi-channel WOV configuration, then a pre-processing configuration. Configure runs the WOV
 * step only when the subclass's EnableSecondStage returns true. It runs the pre-processing step
 * only if the WOV step reported success. The WOV step gathers registry settings, model paths and a
 * channel count, serializes one config and optionally a second, joins them and passes the bytes to
 * ConfigureWov. The pre-processing step puts mic array geometry before a file's bytes and passes
 * them to ConfigurePreProcessing, along with the shared m_ppConfigHeader that subclasses fill in.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MiteRia.ControlModuleWrapper;
using MiteRia.ControlModuleWrapper.Farfield;
using MiteRia.ControlModuleWrapper.MultiChannelWovConfig;
using MiteRia.ControlModuleWrapper.WovControl;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Misc;
using MiteRia.Misc.DirectoryExplorer;
using MiteRia.Proxy;

namespace MiteRia.Controllers.StreamConfigurators
{
    public abstract class DetectionVerificationConfigurator : StreamConfigurator
    {
        protected ModelsControl m_modelsControl;
        protected IIntelWovControl m_control;
        protected IAudioRegistryController m_registryController;
        protected IPpDllController m_ppDllController;
        /// <summary>
        /// Created in the constructor and filled in by subclasses with rate, channel counts and
        /// flags; UpdatePpConfiguration sets HavePp before the header is sent.
        /// </summary>
        protected DvPpConfig m_ppConfigHeader;

        protected abstract void ConfigureWov(byte[] _wovConfig);
        protected abstract void ConfigurePreProcessing(List<byte> _ppConfig);
        protected abstract bool EnableSecondStage();

        /// <summary>
        /// The speech mode is fixed to IntelSpeechModeDingless for every subclass.
        /// </summary>
        public DetectionVerificationConfigurator(
            ModelsControl _modelsControl,
            IIntelWovControl _control,
            IAudioRegistryController _registryController,
            IPpDllController _ppDllController)
            : base(eIntcSpeechMode.IntelSpeechModeDingless)
        {
            m_modelsControl = _modelsControl;
            m_control = _control;
            m_registryController = _registryController;
            m_ppDllController = _ppDllController;
            m_ppConfigHeader = new DvPpConfig();
        }

        public override void Configure(KsStatus _deviceConfiguration)
        {
            if (EnableSecondStage())
            {
                // WOV failures are logged and give false, so pre-processing is skipped; exceptions
                // thrown by UpdatePpConfiguration are not caught here and reach the caller.
                if (UpdateWovConfiguration(_deviceConfiguration))
                {
                    UpdatePpConfiguration();
                }
            }
        }

        /// <summary>
        /// Returns true once ConfigureWov accepts the bytes; any exception in the outer try, from
        /// the registry read, the first serialization or ConfigureWov, is logged as a warning and
        /// yields false.
        /// </summary>
        protected bool UpdateWovConfiguration(KsStatus _deviceConfiguration)
        {
            try
            {
                IntelWovSetupConfiguration wovConfig = new IntelWovSetupConfiguration();
                if (m_registryController.GetRegistryOptions(ref wovConfig) != StatusCode.Success)
                {
                    throw new Exception("Couldn't obtain registry settings!");
                }

                uint sensitivity = wovConfig.userSVSensitivity;

                // When no LPE package path exists for the device's friendly name, lpeModelsPath
                // stays null and null is what both factory calls receive.
                string lpeModels = m_modelsControl.GetLpePackagePath(_deviceConfiguration.DeviceInfo.FriendlyName);
                string[] phrasesGuids = null;
                string[,] lpeModelsPath = null;

                if (!string.IsNullOrEmpty(lpeModels))
                {
                    m_modelsControl.GetUserKeyPhrasesModels(out phrasesGuids, out lpeModelsPath);
                }

                ushort logLevel = (ushort)m_registryController.GetWovLogLevel();
                ushort logComponentMask = (ushort)m_registryController.GetWovLogComponentMask();

                // Channel count for WOV may differ from the device count; see
                // GetChannelsCountForWov.
                uint channelsCountForWov = GetChannelsCountForWov(_deviceConfiguration);

                List<byte> data = new List<byte>();

                ModelsDirectoryExplorer basicDe = DirectoryExplorerFactory.Create(
                    wovConfig.intelDataBlobObjPath, DirectoryType.SinglePa, ConfigurationStage.HighPower) as ModelsDirectoryExplorer;

                // The first config, using ModelFile.PdtThreshold, is mandatory: a failure here
                // escapes to the outer catch and the method returns false.
                IMultiChannelWovConfig wovConfiguration = MultiChannelConfigFactory.CreateMultiChannelWovConfig(
                    sensitivity,
                    basicDe,
                    lpeModelsPath,
                    (byte)channelsCountForWov,
                    (byte)_deviceConfiguration.ChannelsCount,
                    logLevel,
                    logComponentMask,
                    ModelFile.PdtThreshold);

                byte[] wovConfigData = null;
                // SerializeData resets wovConfigData and fills it, throwing if serialization
                // fails.
                SerializeData(wovConfiguration, ref wovConfigData);
                data.AddRange(wovConfigData);

                AudioServiceLogger.Instance.LogInfoMessage(
                    String.Format("WOV UMDF Configuration:{0}{1}", Environment.NewLine, wovConfiguration.ToString()),
                    ServiceLogComponentsMask.AudioService);

                // The second config is optional: a failure only logs a warning, and data then
                // holds just the first block.
                try
                {
                    // Same inputs as the first config except the threshold file,
                    // ModelFile.EchoFfThreshold.
                    IMultiChannelWovConfig wovEchoEcConfiguration = MultiChannelConfigFactory.CreateMultiChannelWovConfig(
                        sensitivity,
                        basicDe,
                        lpeModelsPath,
                        (byte)channelsCountForWov,
                        (byte)_deviceConfiguration.ChannelsCount,
                        logLevel,
                        logComponentMask,
                        ModelFile.EchoFfThreshold);

                    // Overwriting wovConfigData is harmless because AddRange has already copied
                    // the first block into data.
                    SerializeData(wovEchoEcConfiguration, ref wovConfigData);
                    data.AddRange(wovConfigData);

                    AudioServiceLogger.Instance.LogInfoMessage(
                        String.Format("WOV UMDF AEC Configuration:{0}{1}", Environment.NewLine, wovEchoEcConfiguration.ToString()),
                        ServiceLogComponentsMask.AudioService);
                }
                catch
                {
                    AudioServiceLogger.Instance.LogWarningMessage(
                        "WOV UMDF Configuration for AEC not loaded",
                        ServiceLogComponentsMask.AudioService);
                }

                // The payload is the PdtThreshold block followed, when it was built, by the
                // EchoFfThreshold block.
                ConfigureWov(data.ToArray());
                return true;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogWarningMessage(
                    String.Format(
                        "Unable to perform WOV UMDF configuration.{0}{1}",
                        Environment.NewLine, e),
                    ServiceLogComponentsMask.AudioService);
                return false;
            }
        }

        /// <summary>
        /// Whether GetMicArray succeeds decides the payload: on success it is optional geometry
        /// plus the config file's bytes; otherwise an empty list is sent with HavePp false.
        /// </summary>
        protected void UpdatePpConfiguration()
        {
            bool isMono = false;

            List<byte> ppConfigData = new List<byte>();

            DvMicArrayGeometry micArrayHeader = new DvMicArrayGeometry();
            if (m_control.GetMicArray(ref micArrayHeader.Geometry))
            {
                string ppDllConfigPath = m_ppDllController.GetSecondStagePpDllConfigurationFilePath(ref isMono);

                AudioServiceLogger.Instance.LogInfoMessage(
                    String.Format("Setting UMDF dll pre processing config from file: {0}", ppDllConfigPath),
                    ServiceLogComponentsMask.AudioService);

                // A missing config file throws FileNotFoundException, which nothing in this class
                // catches.
                if (!File.Exists(ppDllConfigPath))
                {
                    throw new FileNotFoundException("Configuration file not found.");
                }

                // When the registry flag is set, the geometry header is left out and the payload
                // is only the file's bytes.
                if (!m_registryController.GetDoNotUpdateMicArrayGeo())
                {
                    ppConfigData.AddRange(micArrayHeader.ToByteArray());
                }
                ppConfigData.AddRange(File.ReadAllBytes(ppDllConfigPath));
            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Non array micropnone type - sending empty pp configuration.",
                    ServiceLogComponentsMask.AudioService);
            }

            // True whenever geometry or file bytes were added.
            m_ppConfigHeader.HavePp = (ppConfigData != null && ppConfigData.Count > 0);
            ConfigurePreProcessing(ppConfigData);
        }

        /// <summary>
        /// Mono config gives 1; a non-integrated device gives its ChannelsCount; an integrated
        /// array gives ChannelsCount, less one when usMicArrayType is 0. Example: integrated, 4
        /// channels, type 0 gives 3.
        /// </summary>
        protected virtual uint GetChannelsCountForWov(KsStatus _deviceConfiguration)
        {
            int channelsCount = (int)_deviceConfiguration.ChannelsCount;

            bool isMono = false;
            // Called here only for its isMono output.
            m_ppDllController.GetSecondStagePpDllConfigurationFilePath(ref isMono);

            if (isMono)
            {
                channelsCount = 1;
            }
            else if (!_deviceConfiguration.DeviceInfo.IsIntegratedArray)
            {
                channelsCount = (int)_deviceConfiguration.ChannelsCount;
            }
            else
            {
                INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY micArrayGeometry = new INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY();
                m_control.GetMicArray(ref micArrayGeometry);

                AudioServiceLogger.Instance.LogMessage(
                     String.Format("Mic array type: {0}", (MicArrayType)micArrayGeometry.usMicArrayType),
                     System.Diagnostics.EventLogEntryType.SuccessAudit,
                     ServiceLogComponentsMask.AudioService);

                // Only array type 0 drops a channel; other types keep the full count.
                if (micArrayGeometry.usMicArrayType == 0)
                {
                    channelsCount -= 1;
                }
            }

            // Clamped to at least 1: an integrated array with 1 channel and type 0 drops to 0 and
            // returns 1.
            return (uint)(channelsCount < 1 ? 1 : channelsCount);
        }

        private void SerializeData(
            IMultiChannelWovConfig _wovConfig,
            ref byte[] _data)
        {
            // Cleared first so a caller never keeps bytes from an earlier call when serialization
            // fails.
            _data = null;
            MultiChannelWovStatusCode result = MultiChannelWovConfigSerializer.Serialize(_wovConfig, ref _data);
            if (result != MultiChannelWovStatusCode.Success)
            {
                throw new Exception(String.Format("Failed to serialize multi channel wov configuation. Result: {0}", result));
            }
        }
    }
}
