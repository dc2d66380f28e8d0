/*
 * Builds the low-power DSP configuration blob from the wake-on-voice models of the registered
 * assistants. Refresh picks one of two paths: with several assistants or any user-defined models,
 * it collects threshold and model paths per assistant and has DspPackageCreator merge them with
 * the shared acoustic and constraints models through the SDK; with a single assistant and no
 * user-defined models, it reads that assistant's prebuilt package from disk. The resulting bytes
 * and model list are wrapped by DspBlobFactory and kept in m_configurationBlob, which Get returns.
 * When the registry enables it, the merged package and a text list of its inputs are also dumped
 * to disk.
 */
using MiteRia.Controllers;
using MiteRia.DataTypes;
using MiteRia.DataTypes.FwHeaders;
using MiteRia.Logger;
using MiteRia.Misc;
using MiteRia.Misc.DirectoryExplorer;
using MiteRia.MultiPa;
using MiteRia.IntelWovSdk;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.ConfigurationComposers
{
    /// <summary>
    /// Base class for all dsp configurations.
    /// </summary>
    public abstract class DspConfigurationComposer : ConfigurationComposer
    {
        /// <summary>
        /// Null until a successful Refresh, and set back to null when no assistant is registered; a
        /// failed Refresh leaves the previous value in place.
        /// </summary>
        protected IDspBlob m_configurationBlob;
        private IDspPackageCreator m_dspPackageCreator;
        private IAudioRegistryController m_registryController;

        /// <summary>
        /// For the LowPower stage this gives "LowPower_DspBlop.dsp", a relative name resolved
        /// against the process working directory when dumped.
        /// </summary>
        public string DspBlobFileName { get { return string.Format("{0}_DspBlop.dsp", Stage); } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DspConfigurationComposer(IDspPackageCreator _dspPackageCreator, IAudioRegistryController _registryController, ConfigurationStage _stage) : base(_stage) 
        {
            m_dspPackageCreator = _dspPackageCreator;
            m_registryController = _registryController;
        }

        public override bool Refresh(IWovConfiguration _configuration)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Refreshing WovConfiguration.", ServiceLogComponentsMask.AudioService);
            List<PaWovConfiguration> wovpaConfigurations = _configuration.GetPaConfigurations();
            var registeredAssistantConfigs = _configuration.GetRegisteredAssistants(true);

            // Having no registered assistants is treated as success with nothing to send to the
            // DSP, so callers get true and a null blob.
            if (!registeredAssistantConfigs.Any())
            {
                m_configurationBlob = null;
                return true;
            }

            var sensExplorers = _configuration.GetSinglePaModelsExplorers();

            bool multiPa = registeredAssistantConfigs.Count > 1;

            var models = new List<IntelWovModelCfg>();
            byte[] wovcBlob = null;

            // The merged path is taken, for example, for two assistants, or for one assistant that
            // has any user-defined models.
            if (multiPa || registeredAssistantConfigs.Any(config => config.Udt.Any()))
            {
                IMultiPaModelsExplorer modelsExplorer = _configuration.GetMultiPaModelsExplorer(Stage);
                foreach (var assistant in sensExplorers.Keys)
                {
                    var config = _configuration.Get(assistant.Id);
                    if (config.Pdt)
                    {
                        var threshold = modelsExplorer.GetFilePath(assistant, MultiPaModelsDirectory.ModelFile.Threshold);
                        var phrase = modelsExplorer.GetFilePath(assistant, MultiPaModelsDirectory.ModelFile.PhraseModel);
                        // The index is the list count before adding, so models are numbered 0, 1,
                        // 2… in insertion order; for example, assistant A with a phrase model and
                        // one user model gets 0 and 1, and assistant B's phrase model gets 2.
                        models.Add(new IntelWovModelCfg(assistant, threshold, (uint)models.Count, phrase));
                    }
                    foreach (var config_u in config.Udt)
                    {
                        var path = sensExplorers[assistant].GetFilePath(ModelFile.UdtThreshold, Stage);

                        models.Add(new IntelWovModelCfg(assistant, path, (uint)models.Count, config_u.Udt));
                    }
                }

                // The model paths are passed in the same order as their indices, after the
                // acoustic and constraints files; a null result means the SDK failed or the size
                // limit was exceeded.
                wovcBlob = m_dspPackageCreator.MergeModels(modelsExplorer.GetFilePath(MultiPaModelsExplorer.ModelFile.Acoustic),
                                                           modelsExplorer.GetFilePath(MultiPaModelsExplorer.ModelFile.Constraints), 
                                                           models.Select(config => config.ModelFilePath));

                if(m_registryController.GetDspBlobDumpEnable() && wovcBlob != null)
                    SaveToFile(modelsExplorer.GetFilePath(MultiPaModelsExplorer.ModelFile.Acoustic), models.Select(config => config.ModelFilePath), wovcBlob, DspBlobFileName);
            }
            else
            {
                // First() needs at least one PA configuration, and that assistant must have an
                // entry in sensExplorers, or this throws.
                var paConfig = wovpaConfigurations.First();
                var sensExplorer = sensExplorers[paConfig.Assistant];
                var phrase = sensExplorer.GetFilePath(ModelFile.PdtThreshold, Stage);
                models.Add(new IntelWovModelCfg(paConfig.Assistant, phrase, (uint)models.Count, sensExplorer.GetFilePath(ModelFile.DspPackage, Stage)));
                // A read failure here is not caught and propagates to the caller of Refresh.
                wovcBlob = File.ReadAllBytes(sensExplorer.GetFilePath(ModelFile.DspPackage, Stage));
            }

            // Both a null package from the merge and an empty file make Refresh return false.
            if (wovcBlob != null && wovcBlob.Length != 0)
            {
                m_configurationBlob = DspBlobFactory.CreateDspBlob(wovcBlob, models);

                AudioServiceLogger.Instance.LogInfoMessage(string.Format("{0}: dsp wov config:\n\t{1}", Stage, m_configurationBlob.ToString()), ServiceLogComponentsMask.WovConfiguration);
                return true;
            }

            return false;
        }

        public override object Get()
        {
            return m_configurationBlob;
        }

        /// <summary>
        /// Errors are caught and logged so that a failed debug dump never changes the result of
        /// Refresh.
        /// </summary>
        private void SaveToFile(string _acousticModelPath, IEnumerable<string> _assistantsModels, byte[] _blob, string _filePath)
        {
            try
            {
                FileInfo dspBlobFile = new FileInfo(_filePath);
                // Swaps the extension, turning "LowPower_DspBlop.dsp" into "LowPower_DspBlop.txt"
                // in the same directory.
                string textFileName = dspBlobFile.Name.Replace(dspBlobFile.Extension, ".txt");
                FileInfo dspBlobElements = new FileInfo(Path.Combine(dspBlobFile.DirectoryName, textFileName));

                // Deleting first matters because OpenWrite does not truncate, so a shorter blob
                // written over an old file would leave stale trailing bytes.
                if (dspBlobFile.Exists)
                    dspBlobFile.Delete();
                if (dspBlobElements.Exists)
                    dspBlobElements.Delete();

                using (FileStream output = dspBlobFile.OpenWrite())
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Saving dsp blob under path: " + dspBlobFile.FullName, ServiceLogComponentsMask.AudioService);
                    output.Write(_blob, 0, _blob.Length);
                }

                using (StreamWriter output = dspBlobElements.CreateText())
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Saving dsp blob components under path: " + dspBlobElements.FullName, ServiceLogComponentsMask.AudioService);
                    // The text file lists the acoustic model first, then one line per phrase model
                    // in merge order.
                    output.WriteLine("AM :" + _acousticModelPath);
                    foreach(var assistant in _assistantsModels)
                        output.WriteLine("PM :" + assistant);
                }

            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("Failed to save dsp blob to file.\n" + e.ToString(), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }
        }
    }

    /// <summary>
    /// Fixes the stage to LowPower, which selects the stage-specific model paths and the dump file
    /// name.
    /// </summary>
    public class LowPowerConfigurationComposer : DspConfigurationComposer
    {
        public LowPowerConfigurationComposer(IDspPackageCreator _dspPackageCreator, IAudioRegistryController _registryController)
                                                                                                    : base(_dspPackageCreator, _registryController, ConfigurationStage.LowPower) { }
    }

    public class DspPackageCreator : IDspPackageCreator
    {
        private IIntelWovSdkControl m_wovSdk;
        /// <summary>
        /// Zero means no size limit is enforced.
        /// </summary>
        private UInt32 m_maxWupDataSize;

        public DspPackageCreator(IIntelWovSdkControl _wovSdk, UInt32 _maxWupDataSize)
        {
            m_wovSdk = _wovSdk;
            m_maxWupDataSize = _maxWupDataSize;
        }

        public byte[] MergeModels(string _acousticModel, string _constraintsFile, IEnumerable<string> _paModels)
        {
            byte[] package;
            IntelWovSdkStatus status = m_wovSdk.PrepareLpePackage(_acousticModel, _constraintsFile, _paModels, out package);
            if (status == IntelWovSdkStatus.INTELWOVSDK_STATUS_OK)
            {
                // With a limit of 4096 bytes, a 5000-byte package is rejected and null is
                // returned, which makes Refresh fail.
                if (m_maxWupDataSize != 0 && package.Length > m_maxWupDataSize)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(string.Format("Max dsp package size exceeded, max: {0}, package size: {1}.", m_maxWupDataSize, package.Length),
                                                                                                                                ServiceLogComponentsMask.AudioService);
                    return null;
                }

                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Blob config size: {0}, max dsp package size: {1}.", package.Length, m_maxWupDataSize),
                                                                                                                                ServiceLogComponentsMask.AudioService);
                return package;
            }
            else
            {
                AudioServiceLogger.Instance.LogMessage(string.Format("Failed to merge models, error: {0}", status), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                // Any SDK status other than OK is logged and also yields null rather than a
                // partial package.
                return null;
            }
        }
    }
}
