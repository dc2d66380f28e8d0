using System;
using System.Collections.Generic;

namespace MiteRia.DataTypes.Preprocessing
{
    /// <summary>
    /// Settings for loading a pre-processing plugin and its configuration files.
    /// </summary>
    public struct PpClientConfiguration
    {
        /// <summary>
        /// Preprocessing configuration file path
        /// </summary>
        public Dictionary<int, string> ConfigurationFilePath { get; set; }

        /// <summary>
        /// Preprocessing plugin interface
        /// </summary>
        public string DllPath { get; set; }

        /// <summary>
        /// Data processor library unique guid
        /// </summary>
        public Guid Guid { get; set; }
    }
}
