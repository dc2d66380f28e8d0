/*
 * Sends an ultra-low-power wake-on-voice model to the device through an IOCTL. IsRequired adds the
 * condition that the registry holds a non-empty ULP model path. Configure checks the file and its
 * parent directory and builds a blob of an LpalCfgBlobHeader followed by the DSP package bytes. It
 * sends the blob as big parameter 14 of FEATURE_WOV; every failure is logged and Configure returns
 * without throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.DataTypes.FwHeaders;
using MiteRia.Logger;
using MiteRia.Misc;
using MiteRia.Misc.DirectoryExplorer;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class UlpWovConfigurator : LpalStreamConfigurator
    {
        private IIntelIOCTLControl m_ioctlControl;
        private IAudioRegistryController m_registryController;

        public UlpWovConfigurator(
            IAudioRegistryController _registryController,
            IIntelIOCTLControl _ioctlControl)
            : base(eIntcSpeechMode.IntelSpeechModeDingless)
        {
            m_registryController = _registryController;
            m_ioctlControl = _ioctlControl;
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode)
        {
            return
                base.IsRequired(_deviceConfiguration, _mode) &&
                m_registryController.GetUlpModelPath() != string.Empty;
        }

        public override void Configure(KsStatus _deviceConfiguration)
        {
            string ulpModelPath = m_registryController.GetUlpModelPath();
            // An empty path also stops here, since File.Exists returns false for it.
            if (!File.Exists(ulpModelPath))
            {
                AudioServiceLogger.Instance.LogMessage(
                    String.Format("Ulp model file does not exist! Path: {0}", ulpModelPath),
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                return;
            }

            // The registry path names a file, and its parent directory is explored as a single-PA
            // set for the UltraLowPower stage.
            ModelsDirectoryExplorer directoryExplorer = DirectoryExplorerFactory.Create(
                  Directory.GetParent(ulpModelPath).FullName,
                  DirectoryType.SinglePa,
                  ConfigurationStage.UltraLowPower) as ModelsDirectoryExplorer;

            if (!directoryExplorer.IsDirectoryValid())
            {
                AudioServiceLogger.Instance.LogMessage(
                    String.Format("Specified ulp model directory is not valid. {0}", directoryExplorer.GetModelsDirPath()),
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                return;
            }

            try
            {
                // Exceptions from CreateBlob, such as a missing DSP package file, are caught and
                // logged along with IOCTL failures.
                m_ioctlControl.SetBigParameter(IOCTL_FEATURE.FEATURE_WOV, 14, CreateBlob(directoryExplorer));
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage(
                    String.Format("Unable to send ulp model.\n{0}", e),
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
            }
        }

        /// <summary>
        /// Layout is the header's bytes then the raw DSP model, with DataBlobSize set to the model
        /// length: a 1000-byte model gives a header with DataBlobSize 1000 followed by those 1000
        /// bytes.
        /// </summary>
        public byte[] CreateBlob(ModelsDirectoryExplorer _directoryExplorer)
        {
            byte[] dspModel = File.ReadAllBytes(_directoryExplorer.GetFilePath(ModelFile.DspPackage));

            LpalCfgBlobHeader blobConfig = new LpalCfgBlobHeader()
            {
                KpdSensitivity = ConversionHelper.ToFixed(_directoryExplorer.GetKpdThreshold()),
                SvSensitivity = Int32.MaxValue,
                DataBlobSize = (UInt32)dspModel.Length
            };

            List<byte> blobData = blobConfig.GetData();

            blobData.AddRange(dspModel);
            return blobData.ToArray();
        }
    }
}
