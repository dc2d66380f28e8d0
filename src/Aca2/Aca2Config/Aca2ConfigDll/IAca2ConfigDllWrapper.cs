using System.Collections.Generic;

namespace MiteRia.Aca2.Aca2Config.Aca2ConfigDll
{
    /// <summary>
    /// Provides details extracted from the Intel supplied Aca2 configuration dll.
    /// </summary>
    public interface IAca2ConfigDllWrapper
    {
        /// <summary>
        /// Gets all available scenes and events from the dll.
        /// </summary>
        /// <param name="_availableScenes">List of all available scenes.</param>
        /// <param name="_availableEvents">List of all available events.</param>
        void GetCapabilities(ref List<System.Guid> _availableScenes, ref List<System.Guid> _availableEvents);

        /// <summary>
        /// Gets readable event and scene names from the dll, with corresponding guid.
        /// </summary>
        /// <param name="_readableNamesOfScenes">List of all scene names with their guids.</param>
        /// <param name="_readableNamesOfEvents">List of all event names with their guids.</param>
        void GetDetectorToNameMap(ref List<Aca2ConfigTypes.GuidToNameMapping> _readableNamesOfScenes, ref List<Aca2ConfigTypes.GuidToNameMapping> _readableNamesOfEvents);

        /// <summary>
        /// Builds configuration based on a configuration blob version.
        /// </summary>
        /// <param name="_configType">Configuration version.</param>
        /// <param name="_configurationBlob">Output configuration blob.</param>
        void BuildConfiguration(Aca2ConfigTypes.ConfigurationBlobVersion _configType, ref List<byte> _configurationBlob);
    }
}
