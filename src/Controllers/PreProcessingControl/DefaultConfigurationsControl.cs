/*
 * Loads a table of default pre-processing configuration entries from an XML file once, at
 * construction, and answers lookups against that table. GetConfiguration takes the first entry
 * that matches config type, stage and channel count. It returns the full path of that entry's
 * file, or an empty string when nothing usable is found.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using MiteRia.Logger;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class DefaultConfigurationsControl : IDefaultConfigurationsControl
    {
        #region Private members

        private const string ConfigurationXmlFile = "DefaultConfigs.xml";
        /// <summary>
        /// This is a relative path, so the XML file and every file it names resolve against the
        /// process's current working directory.
        /// </summary>
        private const string DefaultPpConfigDirPath = @".\ConfigurationFiles\";

        /// <summary>
        /// Contain a default PP configuration files paths
        /// </summary>
        private DefaultConfigurations m_defaultConfigurations;

        #endregion

        #region Constructor & Destructor
        public DefaultConfigurationsControl()
        {
            // Any failure, such as a missing file or malformed XML, is logged and swallowed,
            // leaving m_defaultConfigurations null instead of letting construction throw.
            try
            {
                string defaultConfigsPath = Path.Combine(DefaultPpConfigDirPath, ConfigurationXmlFile);

                using (StreamReader reader = new StreamReader(defaultConfigsPath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DefaultConfigurations));
                    m_defaultConfigurations = serializer.Deserialize(reader) as DefaultConfigurations;
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Failed to read default configuration files.\n{e}", 
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }
        }
        #endregion

        #region Public API

        public string GetConfiguration(ConfigType _configType, StageType _stage, int _channelsCount)
        {
            try
            {
                string defaultPpConfigFilePath = string.Empty;

                // Only the first matching entry is used, so later duplicates are ignored. If
                // loading failed, the null table makes this line throw, and the catch below turns
                // that into an empty result.
                ConfigItem selectedConfig = m_defaultConfigurations.Entries.FirstOrDefault(
                    config => config.ConfigType == _configType
                    && config.Stage == _stage
                    && config.ChannelsCount == _channelsCount);

                if (null == selectedConfig || string.IsNullOrEmpty(selectedConfig.Configuration))
                {
                    AudioServiceLogger.Instance.LogInfoMessage($"There is no default config for: {_stage} {_configType}",
                        ServiceLogComponentsMask.AudioService);
                    return string.Empty;
                }

                // The entry's Configuration value is taken as a file name inside the configuration
                // directory; for example, "x.bin" becomes .\ConfigurationFiles\x.bin.
                defaultPpConfigFilePath = Path.Combine(DefaultPpConfigDirPath, selectedConfig.Configuration);

                // Callers get an empty string, not a path to a missing file, so an empty result is
                // the one "no default" signal for every failure case.
                if (!File.Exists(defaultPpConfigFilePath))
                {
                    AudioServiceLogger.Instance.LogWarningMessage("File: " + selectedConfig.Configuration + " does not exists.",
                        ServiceLogComponentsMask.AudioService);
                    return string.Empty;
                }

                return defaultPpConfigFilePath;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Failed to obtain default configuration for: {_configType}\n{e}",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return string.Empty;
            }
        }
        #endregion
    }
}
