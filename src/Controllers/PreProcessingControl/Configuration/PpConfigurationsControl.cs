using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MiteRia.MultiPa;
using MiteRia.StorageControl;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    /// <summary>
    /// This class represents configuration control object, provides interface for obtaining configuration objects.
    /// </summary>
    public class PpConfigurationsControl : IPpConfigurationsControl
    {
        /// <summary>
        /// Constant value for configuration type purpose.
        /// </summary>
        private const ConfigType m_configTypePreProcessing = ConfigType.PreProcessing;

        /// <summary>
        /// Default configuration object.
        /// </summary>
        private readonly DefaultConfigurations m_defaultConfigurations;

        /// <summary>
        /// Storage provider responsible for communication with immutable storage.
        /// </summary>
        private readonly ImmutableStorageProvider m_immutableStorageProvider;

        /// <summary>
        /// Constructor, maps XML configuration file to the object and saves it in the field.
        /// </summary>
        /// <param name="_immutableStorageProvider">Provides interface for getting information about configuration storage.</param>
        /// <param name="_xmlFileName">Xml file with prepared configurations.</param>
        public PpConfigurationsControl(ImmutableStorageProvider _immutableStorageProvider, string _xmlFileName)
        {
            // An empty name is rejected here, before any storage lookup, so every later failure
            // comes from the storage or the XML itself.
            if (string.IsNullOrEmpty(_xmlFileName))
            {
                throw new ArgumentNullException("Incorrect parameter's value, file name is empty.");
            }

            m_immutableStorageProvider = _immutableStorageProvider;
            // The XML is read once at construction; later edits to the file are not seen by this
            // instance.
            m_defaultConfigurations = GetConfigurations(_xmlFileName);
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <param name="_assistant">assistant that should be used.</param>
        /// <param name="_channelsCount"> current Streaming channels count.</param>
        /// <returns></returns>
        public PpConfiguration GetConfiguration(PersonalAssistant _assistant, int _channelsCount)
        {
            string configFullPath = string.Empty;
            byte[] configBlob = new byte[0];
            string vendorDllName = string.Empty;

            try
            {
                // Falls back through assistant and channel combinations, so the result is null
                // only when even the default assistant has no channel-agnostic entry.
                ConfigItem defaultConfig = GetConfigItem(_assistant.Id, _channelsCount);

                // The path stays empty when no entry matched, but the next lines still dereference
                // the entry, so a null match ends in the catch below.
                configFullPath = defaultConfig != null ? m_immutableStorageProvider.GetFileFullPath(defaultConfig.Configuration) : string.Empty;
                vendorDllName = defaultConfig.PpVendorDllFile;

                using (FileStream configFileStream = m_immutableStorageProvider.GetStream(defaultConfig.Configuration, FileMode.Open))
                {
                    configBlob = new byte[configFileStream.Length];
                    // The whole file is read in one call into a buffer sized from its length,
                    // which assumes the file fits in an int-sized array.
                    configFileStream.Read(configBlob, 0, (int)configFileStream.Length);
                }
            }
            catch (Exception exception)
            {
                // Every failure, including a missing entry or an unreadable file, is rethrown with
                // the assistant acronym and channel count so the log names the combination that
                // failed.
                throw new Exception(string.Format("Failed to obtain default configuration for {0} configuration type, {1} personal assistant and {2} channels. \n{3}", m_configTypePreProcessing, _assistant.Acronym, _channelsCount, exception));
            }

            return new PpConfiguration(vendorDllName, configBlob, configFullPath);
        }

        /// <summary>
        /// Gets configurations.
        /// </summary>
        /// <returns>The configurations.</returns>
        public List<string> GetDlls()
        {
            // Distinct keeps one name per vendor library even when many entries share it, so each
            // library is listed once.
            return m_defaultConfigurations.Entries.Select(entry => entry.PpVendorDllFile).Distinct().ToList();
        }

        /// <summary>
        /// Returns config item from configuration class. Creates appropriate if exists.
        /// </summary>
        /// <param name="_assistant">Personal assistant.</param>
        /// <param name="_channelsCount">Required channels count.</param>
        /// <returns>Appropriate config item from configuration class, null if not exists.</returns>
        private ConfigItem GetConfigItem(Guid _assistant, int _channelsCount)
        {
            // Lookup order is exact assistant and channels, then assistant with -1, then default
            // assistant with channels, then default assistant with -1; -1 marks an entry that
            // applies to any channel count.
            ConfigItem result = GetConfig(_assistant, _channelsCount);
            if (result == null)
            {
                result = GetConfig(_assistant, -1);
            }

            if (result == null)
            {
                result = GetConfig(PpConstVariables.DefaultAssistantId, _channelsCount);
            }

            if (result == null)
            {
                result = GetConfig(PpConstVariables.DefaultAssistantId, -1);
            }

            return result;
        }

        /// <summary>
        /// Returns default configuration based on _assistant and _channelsCount.
        /// </summary>
        /// <param name="_assistant">Personal assistant.</param>
        /// <param name="_channelsCount">Required channels count.</param>
        /// <returns>Configuration config item based on _assistant and _channelsCount, null otherwise</returns>
        private ConfigItem GetConfig(Guid _assistant, int _channelsCount)
        {
            // Only pre-processing entries for the third stage are considered; if several match,
            // the first in file order wins.
            return m_defaultConfigurations.Entries.Where(config =>
            config.ConfigType == m_configTypePreProcessing &&
            config.Stage == StageType.ThirdStage &&
            config.PaVendorId == _assistant &&
            config.ChannelsCount == _channelsCount).FirstOrDefault();
        }

        /// <summary>
        /// Gets default configurations.
        /// </summary>
        /// <param name="_xmlFilePath">The XML file path.</param>
        /// <returns>DefaultConfigurations.</returns>
        /// <exception cref="Exception"> Failed to read default configuration files.</exception>
        private DefaultConfigurations GetConfigurations(string _xmlFilePath)
        {
            try
            {
                using (FileStream filestream = m_immutableStorageProvider.GetStream(_xmlFilePath, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DefaultConfigurations));
                    // The as cast yields null if the root element deserializes to a different
                    // type, and that null is stored without a check.
                    return serializer.Deserialize(filestream) as DefaultConfigurations;
                }
            }
            catch (Exception ex)
            {
                // Wraps any storage or XML error so construction fails with one message that
                // includes the inner exception text.
                throw new Exception(string.Format("Failed to read default configuration files.\n{0}", ex));
            }
        }
    }
}
