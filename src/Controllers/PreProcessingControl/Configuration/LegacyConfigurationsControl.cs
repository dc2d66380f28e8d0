/*
 * Produces the preprocessing DLL name and its configuration blob from registry settings that are
 * read once, at construction. When the registry marks the DLL as the default one and names a
 * configuration file, that file is compared with the default configuration for the assistant and
 * channel count. A newer-format default can then replace an older custom file while keeping the
 * custom gains. Otherwise the named file is passed through as raw bytes, or an empty blob is used
 * when no file is named.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes.Preprocessing;
using MiteRia.MultiPa;
using MiteRia.StorageControl;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    public class LegacyConfigurationsControl : IPpConfigurationsControl
    {
        #region Private members

        private readonly IAudioRegistryController m_registryController;

        private readonly string m_ppDllName;
        private readonly bool m_isDefaultDll;
        private readonly DefaultConfigurationsControl_v2 m_defaultConfigurationsControl;
        
        private readonly string m_ppDllConfigurationFile;

        #endregion

        #region Public members

        public LegacyConfigurationsControl(ImmutableStorageProvider _storageProvider, IAudioRegistryController _registryController)
        {
            if (_storageProvider == null)
            {
                throw new ArgumentNullException($"Parameter {nameof(_storageProvider)} of type {typeof(ImmutableStorageProvider)} is null.");
            }

            if (_registryController == null)
            {
                throw new ArgumentNullException($"Parameter {nameof(_registryController)} of type {typeof(AudioRegistryController)} is null.");
            }

            m_registryController = _registryController;

            m_isDefaultDll = false;
            // m_isDefaultDll starts false and is set by the registry call through its ref
            // argument.
            m_ppDllName = m_registryController.GetPpDllName(ref m_isDefaultDll);
            m_ppDllConfigurationFile = m_registryController.GetPpDllConfigurationFilePath();

            m_defaultConfigurationsControl = new DefaultConfigurationsControl_v2(_storageProvider);
        }

        #region IPpConfigurationsControl implementation

        public PpConfiguration GetConfiguration(PersonalAssistant _assistant, int _channelsCount)
        {
            byte[] ppDllConfiguration;

            if (m_isDefaultDll && m_ppDllConfigurationFile != string.Empty)
            {
                IntelPreprocessingConfguration intelPreprocessingConfiguration = new IntelPreprocessingConfguration(m_ppDllConfigurationFile);
                var defaultConfObj = m_defaultConfigurationsControl.GetConfiguration(_assistant, _channelsCount);

                // The reference is the default configuration file with the custom file's AEC and
                // ASR gains written into its blob.
                IntelPreprocessingConfguration referenceConfiguration = new IntelPreprocessingConfguration(defaultConfObj.ConfigPath, intelPreprocessingConfiguration);

                // Relies on the enum order of format versions. A Gen20 custom file with a Gen30
                // default uses the default blob carrying the custom gains. A Gen30 custom file
                // with a Gen20 default throws. Equal versions keep the custom blob unchanged.
                if (intelPreprocessingConfiguration.GetFormatVersion() <= IntelSstPpConfigFormat.Gen20 && referenceConfiguration.GetFormatVersion() > intelPreprocessingConfiguration.GetFormatVersion())
                {
                    intelPreprocessingConfiguration = referenceConfiguration;
                }
                else if (referenceConfiguration.GetFormatVersion() < intelPreprocessingConfiguration.GetFormatVersion())
                {
                    throw new Exception("Custom config version is higher than current PP IP version.");
                }

                ppDllConfiguration = intelPreprocessingConfiguration.GetConfigurationBlob();
            }
            else if (m_ppDllConfigurationFile == string.Empty)
            {
                ppDllConfiguration = new byte[0];
            }
            else
            {
                // Reached only for a non-default DLL that has a configuration file; its bytes go
                // to the DLL unmodified.
                ppDllConfiguration = File.ReadAllBytes(m_ppDllConfigurationFile);
            }

            return new PpConfiguration(m_ppDllName, ppDllConfiguration);
        }

        /// <summary>
        /// Reads the DLL name from the registry again on each call and ignores the default flag, so
        /// the list always has exactly one entry.
        /// </summary>
        public List<string> GetDlls()
        {
            bool isDefault = false;
            return new List<string> { m_registryController.GetPpDllName(ref isDefault) };
        }

        #endregion

        #endregion
    }
}
