/*
 * Declares calls into an ACA2 configuration library: API and build version queries, detector
 * capability and name-map queries per detector type, and building a configuration blob.
 */
namespace MiteRia.Aca2.Aca2Config.Aca2ConfigDll
{
    public interface IAca2ConfigMethods
    {
        void GetApiVersion(ref uint _major, ref uint _minor);
        System.IntPtr GetBuildVersion();
        /// <summary>
        /// Results go into a caller-supplied unmanaged buffer bounded by _maxSize, and a size comes
        /// back through _size.
        /// </summary>
        Aca2ConfigTypes.ConfigStatus GetCapabilities(System.IntPtr _availableDetectors, uint _maxSize, ref uint _size, Aca2ConfigTypes.DetectorType _detectorType);
        Aca2ConfigTypes.ConfigStatus GetDetectorToNameMap(System.IntPtr _detectorNameMap, uint _maxSize, ref uint _size, Aca2ConfigTypes.DetectorType _detectorType);
        Aca2ConfigTypes.ConfigStatus BuildConfiguration(Aca2ConfigTypes.ConfigurationBlobVersion _config, ref System.IntPtr _configurationBlob, ref ulong _configurationBlobSize);
    }
}
