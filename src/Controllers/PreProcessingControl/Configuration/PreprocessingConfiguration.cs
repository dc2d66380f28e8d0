/*
 * Loads a preprocessing configuration file fully into memory when constructed and hands the bytes
 * out on request. The gain and format getters are virtual and return neutral defaults unless a
 * subclass overrides them.
 */
using System.IO;
using MiteRia.DataTypes.Preprocessing;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    /// <summary>
    /// Class representing PP configuration.
    /// </summary>
    public class PreprocessingConfiguration : IPreprocessingConfiguration
    {
        protected byte[] m_configBlob = null;

        #region public methods

        /// <summary>
        /// Actual constructor - stores configuration. 
        /// </summary>
        /// <param name="_configPath">Path to file with configuration.</param>
        public PreprocessingConfiguration(string _configPath)
        {
            // The existence check runs first, so a wrong path fails with a FileNotFoundException
            // that names the path rather than with a read error.
            if (!File.Exists(_configPath))
            {
                throw new FileNotFoundException("Configuration not found! Path: " + _configPath + ".");
            }

            m_configBlob = File.ReadAllBytes(_configPath);
        }

        /// <summary>
        /// Returns the same array that the constructor read, so any change a caller makes to it is
        /// seen by every later caller.
        /// </summary>
        public byte[] GetConfigurationBlob()
        {
            return m_configBlob;
        }

        /// <inheritdoc />
        public virtual float GetAecGain()
        {
            return 0.0f;
        }

        /// <inheritdoc />
        public virtual float GetAsrGain()
        {
            return 0.0f;
        }

        /// <inheritdoc />
        public virtual IntelSstPpConfigFormat GetFormatVersion()
        {
            return IntelSstPpConfigFormat.Undefined;
        }

        #endregion //public methods
    }
}
