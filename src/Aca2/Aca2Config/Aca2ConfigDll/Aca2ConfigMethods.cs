/*
 * Loads the ACA2 configurator native library from a path read from the feature registry, binds its
 * exported functions to typed delegates once in the constructor, and exposes them as methods that
 * forward arguments and results unchanged. Aca2ConfigDelegates declares the native signatures, and
 * Aca2ConfigTypes holds the enums and the fixed-size Guid-to-name struct those signatures marshal.
 * Status codes from native code are returned to callers as ConfigStatus values rather than turned
 * into exceptions.
 */
using MiteRia.Dll;
using MiteRia.Aca2.Aca2Registry;
using MiteRia.Logger;
using System.Runtime.InteropServices;

namespace MiteRia.Aca2.Aca2Config.Aca2ConfigDll
{
    /// <summary>
    /// Wrapper around the Aca2 configurator dll. 
    /// This dll is used to get available scenes and events, readable names for them, and build configurations.
    /// All provided methods defined in xml and h files of the dll are mapped and ready for use.
    /// </summary>
    public class Aca2ConfigMethods : IAca2ConfigMethods
    {
        /// <summary>
        /// Binding happens up front. The registry supplies the library path, the two search flags
        /// below are OR'ed together for the load, and each export is looked up by its exact
        /// exported name, so changing one of these strings breaks that lookup. The success message
        /// is logged only after all five lookups have returned.
        /// </summary>
        public Aca2ConfigMethods(IAca2FeatureRegistryController _aca2RegistryController)
        {
            var dllPath = _aca2RegistryController.GetAca2ConfigDllPath();
            m_aca2CfgDllHandle = DllLoader.LoadDllSafe(dllPath, LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR | LOAD_LIBRARY_SEARCH_DEFAULT_DIRS);
            // DangerousGetHandle exposes the raw module handle for the export lookups. The
            // DllSafeHandle itself is kept in m_aca2CfgDllHandle, so the module stays referenced
            // while the delegates that point into it are in use.
            m_getApiVersionDelegate = DllLoader.GetDelegate<Aca2ConfigDelegates.GetApiVersion>(m_aca2CfgDllHandle.DangerousGetHandle(),       "GetApiVersion");
            m_getBuildVersionDelegate = DllLoader.GetDelegate<Aca2ConfigDelegates.GetBuildVersion>(m_aca2CfgDllHandle.DangerousGetHandle(),     "GetBuildVersion");
            m_getCapabilitiesDelegate = DllLoader.GetDelegate<Aca2ConfigDelegates.Aca2GetCapabilitiesDelegate>(m_aca2CfgDllHandle.DangerousGetHandle(), "GetCapabilities");
            m_getDetectorToNameMapDelegate = DllLoader.GetDelegate<Aca2ConfigDelegates.Aca2GetDetectorToNameMapDelegate>(m_aca2CfgDllHandle.DangerousGetHandle(), "GetDetectorToNameMap");
            m_buildConfigurationDelegate = DllLoader.GetDelegate<Aca2ConfigDelegates.Aca2BuildConfigurationDelegate>(m_aca2CfgDllHandle.DangerousGetHandle(), "BuildConfiguration");

            AudioServiceLogger.Instance.LogVerboseMessage($"Successfully loaded {dllPath} and all of it's methods.", ServiceLogComponentsMask.AudioService);
        }

        public void GetApiVersion(ref uint _major, ref uint _minor)
        {
            m_getApiVersionDelegate(ref _major, ref _minor);
        }

        /// <summary>
        /// The pointer is returned exactly as native code produced it; it is not marshaled to a
        /// managed string, so interpreting it is left to the caller.
        /// </summary>
        public System.IntPtr GetBuildVersion()
        {
            return m_getBuildVersionDelegate();
        }

        /// <summary>
        /// The caller owns the buffer at _availableDetectors and states its capacity in _maxSize.
        /// The count written back through _size and the returned status both come straight from
        /// native code. _detectorType is passed as its integer value, 0 for EVENTS_DETECTION and 1
        /// for SCENES_CLASSIFICATION.
        /// </summary>
        public Aca2ConfigTypes.ConfigStatus GetCapabilities(System.IntPtr _availableDetectors, uint _maxSize, ref uint _size, Aca2ConfigTypes.DetectorType _detectorType)
        {
            return m_getCapabilitiesDelegate(_availableDetectors, _maxSize, ref _size, _detectorType); 
        }

        public Aca2ConfigTypes.ConfigStatus GetDetectorToNameMap(System.IntPtr _detectorNameMap, uint _maxSize, ref uint _size, Aca2ConfigTypes.DetectorType _detectorType)
        {
            return m_getDetectorToNameMapDelegate(_detectorNameMap, _maxSize, ref _size, _detectorType);
        }

        /// <summary>
        /// The blob pointer and its size are outputs written by native code. The wrapper neither
        /// copies the bytes into managed memory nor releases them.
        /// </summary>
        public Aca2ConfigTypes.ConfigStatus BuildConfiguration(Aca2ConfigTypes.ConfigurationBlobVersion _config, ref System.IntPtr _configurationBlob, ref ulong _configurationBlobSize)
        {
            return m_buildConfigurationDelegate(_config, ref _configurationBlob, ref _configurationBlobSize);
        }

        /// <summary>
        /// These values match the Windows LoadLibraryEx flags of the same names: search the loaded
        /// library's own directory, then the default search directories.
        /// </summary>
        private const uint LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100;
        private const uint LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000;

        private DllSafeHandle m_aca2CfgDllHandle;
        private Aca2ConfigDelegates.GetApiVersion m_getApiVersionDelegate;
        private Aca2ConfigDelegates.GetBuildVersion m_getBuildVersionDelegate;
        private Aca2ConfigDelegates.Aca2GetCapabilitiesDelegate m_getCapabilitiesDelegate;
        private Aca2ConfigDelegates.Aca2BuildConfigurationDelegate m_buildConfigurationDelegate;
        private Aca2ConfigDelegates.Aca2GetDetectorToNameMapDelegate m_getDetectorToNameMapDelegate;
    }

    /// <summary>
    /// Encapsulation of all delagate functions from the ACA configurator dll, so they can be easily used
    /// and extended in code.
    /// </summary>
    public class Aca2ConfigDelegates
    {
        public Aca2ConfigDelegates()
        {
        }

        /// <summary>
        /// Each signature must match its native export exactly; ref parameters marshal as pointers
        /// to the caller's variables.
        /// </summary>
        public delegate void GetApiVersion(ref uint _major, ref uint _minor);

        public delegate System.IntPtr GetBuildVersion();

        public delegate Aca2ConfigTypes.ConfigStatus Aca2GetCapabilitiesDelegate(System.IntPtr _availableDetectors, uint _maxSize, ref uint _size, Aca2ConfigTypes.DetectorType _detectorType);

        public delegate Aca2ConfigTypes.ConfigStatus Aca2GetDetectorToNameMapDelegate(System.IntPtr _detectorNameMap, uint _maxSize, ref uint _size, Aca2ConfigTypes.DetectorType _detectorType);

        /// <summary>
        /// ConfigurationBlobVersion marshals as its integer value, so FIRMWARE and its alias
        /// CONFIG_USB both arrive as 0.
        /// </summary>
        public delegate Aca2ConfigTypes.ConfigStatus Aca2BuildConfigurationDelegate(Aca2ConfigTypes.ConfigurationBlobVersion _config, ref System.IntPtr _configurationBlob, ref ulong _configurationBlobSize);
    }

    public static class Aca2ConfigTypes
    {
        /// <summary>
        /// Because CONFIG_USB equals FIRMWARE, both map to the firmware module type, and SOFTWARE
        /// maps to DetectorModuleTypeDvd. Any other integer cast to the enum throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Detector.DetectorModuleType ConfigBlobVersionToDetectorModuleType(Aca2ConfigTypes.ConfigurationBlobVersion _configurationBlobVersion)
        {
            switch (_configurationBlobVersion)
            {
                case ConfigurationBlobVersion.FIRMWARE:
                    return Detector.DetectorModuleType.DetectorModuleTypeFW;
                case ConfigurationBlobVersion.SOFTWARE:
                    return Detector.DetectorModuleType.DetectorModuleTypeDvd;
                default:
                    throw new System.ArgumentOutOfRangeException(
                        $"{_configurationBlobVersion} is out of range for conversion.");
            }
        }

        public enum DetectorType
        {
            EVENTS_DETECTION = 0,
            SCENES_CLASSIFICATION = 1
        }

        public enum ConfigStatus
        {
            OK = 0,
            SUCCESS = OK,
            NOT_ENOUGH_MEMORY = 1,
            CONFIG_BLOB_NOT_FOUND = 2
        }

        public enum ConfigurationBlobVersion
        {
            FIRMWARE = 0,
            CONFIG_USB = FIRMWARE,
            SOFTWARE = 1
        }

        /// <summary>
        /// The layout is fixed for native interop: with Pack = 1, the 16-byte Guid is followed
        /// directly by a 32-byte ANSI name, and 16 + 32 = 48 bytes matches Size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 48, CharSet = CharSet.Ansi)]
        public struct GuidToNameMapping
        {
            public GuidToNameMapping(System.Guid guid, string name)
            {
                Guid = guid;
                Name = name;
            }

            /// <summary>
            /// Checks equality based on all structure members.
            /// </summary>
            /// <param name="obj">Object to compare to.</param>
            /// <returns>Returns true if members are equal, false if not or on error.</returns>
            public override bool Equals(object obj)
            {
                // If parameter is null or of different types then return false.
                if (obj == null || obj.GetType() != GetType())
                    return false;

                // At this point we know we have correctly formated object.
                // Cast object to required type.
                var guidToNameMapping = (GuidToNameMapping)obj;

                // Test if members are equal.
                return Guid == guidToNameMapping.Guid &&
                    Name == guidToNameMapping.Name;
            }

            /// <summary>
            /// XOR of both members' hashes gives mappings that are equal under Equals the same
            /// hash; a null Name makes this throw.
            /// </summary>
            public override int GetHashCode()
            {
                return Guid.GetHashCode() ^ Name.GetHashCode();
            }

            public override string ToString()
            {
                return $"Guid: {Guid}, Name: {Name}; ";
            }

            private const int MAX_NAME_LENGTH = 32;

            public System.Guid Guid;
            /// <summary>
            /// ByValTStr with SizeConst 32 marshals into a fixed 32-byte field that includes the
            /// terminating null, so at most 31 characters survive and longer names are truncated.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_NAME_LENGTH)]
            public string Name;
        }
    }
}
