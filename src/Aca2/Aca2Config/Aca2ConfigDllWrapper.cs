/*
 * Wraps an injected set of native configuration methods and turns their pointer-and-status results
 * into managed lists and byte lists. The constructor stores the method set and at once logs the
 * API and build versions. GetCapabilities and GetDetectorToNameMap each run a query once for scene
 * classification and once for event detection. Each query goes through a private pair: an outer
 * method that allows one retry with a larger buffer, and an inner method that makes one native
 * call and copies the results. BuildConfiguration copies the returned configuration blob. Failures
 * surface as InvalidOperationException.
 */
namespace MiteRia.Aca2.Aca2Config
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Linq;
    using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
    using MiteRia.DataTypes;
    using MiteRia.Logger;
    using MiteRia.Misc.Marshalling;
    using System.Runtime.InteropServices;

    public class Aca2ConfigDllWrapper: Aca2ConfigDll.IAca2ConfigDllWrapper
    {
        /// <summary>
        /// Every native call in this class goes through this interface; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private IAca2ConfigMethods m_aca2ConfigMethods;

        public Aca2ConfigDllWrapper(
            IAca2ConfigMethods _aca2ConfigMethods
            )
        {
            // The interface must be stored before the two version queries run, since both call
            // through it; the constructor only logs a bad version result and does not fail.
            m_aca2ConfigMethods = _aca2ConfigMethods;
            GetAndLogApiVersion();
            GetAndLogBuildVersion();
        }

        private void GetAndLogApiVersion()
        {
            uint apiMajor = 0;
            uint apiMinor = 0;

            m_aca2ConfigMethods.GetApiVersion(ref apiMajor, ref apiMinor);
            // Both numbers start at zero and are passed by ref, so 0.0 afterwards is read as the
            // call not having filled them in; any other pair, such as 2.1, is logged as version
            // text.
            if (0 == apiMajor && 0 == apiMinor)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Failed to get Aca Cfg dll API version.", ServiceLogComponentsMask.AudioService);
            }
            else
            {               
                AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Aca cfg dll API version {0}.{1}.", apiMajor, apiMinor), ServiceLogComponentsMask.AudioService);
            }
        }

        private void GetAndLogBuildVersion()
        {
            var buildVersionPtr = m_aca2ConfigMethods.GetBuildVersion();
            if (IntPtr.Zero == buildVersionPtr)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Returned Aca Cfg dll build version ptr is null.", ServiceLogComponentsMask.AudioService);
            }
            else
            {
                // Reads ANSI text from the returned address up to the first zero byte; an empty
                // result is logged as a failure rather than as a version.
                var buildVersion = Marshal.PtrToStringAnsi(buildVersionPtr);
                if (String.Empty == buildVersion)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to get Aca Cfg dll build version from ptr: {0}.", buildVersionPtr), ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Aca cfg dll build version " + buildVersion + ".", ServiceLogComponentsMask.AudioService);
                }
            }
        }

        /// <summary>
        /// Runs the scene query first, then the event query; each ref list is replaced with a new
        /// list, and an exception from the first query leaves the second list untouched.
        /// </summary>
        public void GetCapabilities(
            ref List<Guid> _availableScenes,
            ref List<Guid> _availableEvents)
        {
            // Real world scenes detectors.
            GetCapabilitiesForDetectorType(Aca2ConfigTypes.DetectorType.SCENES_CLASSIFICATION, ref _availableScenes);

            // Sounds (events) detectors
            GetCapabilitiesForDetectorType(Aca2ConfigTypes.DetectorType.EVENTS_DETECTION, ref _availableEvents);
        }

        /// <summary>
        /// Each ref list is reassigned by the helper, so callers must read the ref argument after
        /// the call rather than a list instance they held before.
        /// </summary>
        public void GetDetectorToNameMap(
            ref List<Aca2ConfigTypes.GuidToNameMapping> _readableNamesOfScenes,
            ref List<Aca2ConfigTypes.GuidToNameMapping> _readableNamesOfEvents)
        {
            // Real world scenes detectors.
            GetDetectorToNameMapForDetectorType(Aca2ConfigTypes.DetectorType.SCENES_CLASSIFICATION, ref _readableNamesOfScenes);

            // Sounds (events) detectors
            GetDetectorToNameMapForDetectorType(Aca2ConfigTypes.DetectorType.EVENTS_DETECTION, ref _readableNamesOfEvents);
        }

        public void BuildConfiguration(Aca2ConfigTypes.ConfigurationBlobVersion _config, ref List<byte> _configurationBlob)
        {

            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Building configuration for config type: {0}.", _config), ServiceLogComponentsMask.AudioService);
            IntPtr configurationBlobPtr = IntPtr.Zero;   // allocated in ACA2_Config_Wrapper.dll
            ulong configurationBlobSize = 0;
            // The native call writes both the blob address and its byte count; they are read only
            // on SUCCESS, and any other status throws below with the status in the message.
            Aca2ConfigTypes.ConfigStatus cfgDllBuildStatus = m_aca2ConfigMethods.BuildConfiguration(_config, ref configurationBlobPtr, ref configurationBlobSize);
            if (Aca2ConfigTypes.ConfigStatus.SUCCESS == cfgDllBuildStatus)
            {
                try
                {
                    // For the USB config type a zero-byte blob is accepted and yields an empty
                    // list, keeping the caller's list instance; otherwise the bytes are copied
                    // into a fresh list that replaces the ref argument.
                    if (0 == configurationBlobSize && Aca2ConfigTypes.ConfigurationBlobVersion.CONFIG_USB == _config)
                    {
                        AudioServiceLogger.Instance.LogVerboseMessage("Empty FW ACA configuration returned, assuming embedded config.", ServiceLogComponentsMask.AudioService);
                        _configurationBlob.Clear();
                    }
                    else
                    {
                        _configurationBlob = IntPtrConversion.IntPtrToByteArray(configurationBlobPtr, configurationBlobSize).ToList<byte>();
                    }
                }
                catch (ArgumentException e)
                {
                    // An ArgumentException from the pointer conversion is rethrown as
                    // InvalidOperationException, so callers handle one exception type from this
                    // method.
                    throw new InvalidOperationException(String.Format("Could not build configuration: {0}.", e));
                }
            }
            else
            {
                throw new InvalidOperationException(String.Format("Could not build configuration: {0}.", cfgDllBuildStatus));
            }

            // Reached only on success; for the empty USB case the logged size is 0.
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("BuildConfiguration status: {0}, size: {1}.", cfgDllBuildStatus, configurationBlobSize), ServiceLogComponentsMask.AudioService);
        }

        /// <summary>
        /// Makes at most two attempts: first with room for 8 GUIDs, then, if the answer is
        /// NOT_ENOUGH_MEMORY with a count of at least 8, once more with exactly that count. A
        /// reported count of 12 leads to a second call with a 12-GUID buffer. A count of 5 is
        /// logged as invalid, and because the status stays NOT_ENOUGH_MEMORY, it ends in the
        /// exception.
        /// </summary>
        private void GetCapabilitiesForDetectorType(Aca2ConfigTypes.DetectorType _detectorType, ref List<Guid> _availableDetectors)
        {
            uint reservedSize = 8;
            uint requiredSize = 0;

            var status = GetCapabilitiesForDetectorType(_detectorType, reservedSize, ref _availableDetectors, ref requiredSize);
            if (Aca2ConfigTypes.ConfigStatus.NOT_ENOUGH_MEMORY == status)
            {
                if (requiredSize < reservedSize)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Returned required size: {0} is invalid.", requiredSize), ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Returned status: {0} - repeating call with updated size: {1}.", status, requiredSize), ServiceLogComponentsMask.AudioService);
                    // requiredSize is both the buffer size and the ref output here, so afterwards
                    // it holds the count from the second call; no third attempt is made.
                    status = GetCapabilitiesForDetectorType(_detectorType, requiredSize, ref _availableDetectors, ref requiredSize);
                }
            }

            if (Aca2ConfigTypes.ConfigStatus.SUCCESS != status)
            {
                // Any status other than SUCCESS after at most two calls ends here, including a
                // second NOT_ENOUGH_MEMORY.
                throw new InvalidOperationException(string.Format("Could not get capabilities for {0}.", _detectorType));
            }

        }

        /// <summary>
        /// Makes one native call. It sizes a new list and a Guid array to _preallocSize and passes
        /// the handle's address as the output buffer. On SUCCESS it copies _requiredSize entries
        /// into the list. On any other status the ref list is still replaced, with an empty one.
        /// </summary>
        private Aca2ConfigTypes.ConfigStatus GetCapabilitiesForDetectorType(Aca2ConfigTypes.DetectorType _detectorType, uint _preallocSize, ref List<Guid> _availableDetectors, ref uint _requiredSize)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Entry, detectorType: {0}, max size: {1}.", _detectorType, _preallocSize), ServiceLogComponentsMask.AudioService);

            // 1. Preallocate space for data.
            _availableDetectors = new List<Guid>((int)_preallocSize);
            var availableDetectorsPtr = new PtrToMemorySafeHandle<Guid[]>(new Guid[_preallocSize]);

            // 2. Call Config DLL method.
            var status = m_aca2ConfigMethods.GetCapabilities(availableDetectorsPtr.DangerousGetHandle(), _preallocSize, ref _requiredSize, _detectorType);

            // 3. Marshall Data if success.
            if (Aca2ConfigTypes.ConfigStatus.SUCCESS == status)
            {
                // Iterate over struct memory
                IntPtr unsafePtr = availableDetectorsPtr.DangerousGetHandle();

                // The reported count, not the buffer size, bounds the loop; each step advances by
                // the marshalled Guid size of 16 bytes, so the third entry is read at byte offset
                // 32.
                for (int i = 0; i < _requiredSize; ++i)
                {
                    var detector = (Guid)Marshal.PtrToStructure(unsafePtr, typeof(Guid));
                    _availableDetectors.Add(detector);
                    unsafePtr += Marshal.SizeOf(typeof(Guid));
                }
            }
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Exit, status: {0}, size: {1}, detectors available: {2}", status, _requiredSize, String.Join(" ", _availableDetectors)), ServiceLogComponentsMask.AudioService);

            return status;
        }

        /// <summary>
        /// Follows the same retry rule as the capabilities query: 8 mappings first, then one larger
        /// attempt when the reported count is at least 8. Otherwise it throws an exception that
        /// includes the final status.
        /// </summary>
        private void GetDetectorToNameMapForDetectorType(Aca2ConfigTypes.DetectorType _detectorType, ref List<Aca2ConfigTypes.GuidToNameMapping> _detectorNameToMap)
        {
            uint reservedSize = 8;
            uint requiredSize = 0;

            var status = GetDetectorToNameMapForDetectorType(_detectorType, reservedSize, ref _detectorNameToMap, ref requiredSize);
            if (Aca2ConfigTypes.ConfigStatus.NOT_ENOUGH_MEMORY == status)
            {
                if (requiredSize < reservedSize)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Returned required size: {0} is invalid.", requiredSize), ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    AudioServiceLogger.Instance.LogInfoMessage(String.Format("Returned status: {0} - repeating call with updated size: {1}.", status, requiredSize), ServiceLogComponentsMask.AudioService);
                    status = GetDetectorToNameMapForDetectorType(_detectorType, requiredSize, ref _detectorNameToMap, ref requiredSize);
                }
            }

            if (Aca2ConfigTypes.ConfigStatus.SUCCESS != status)
            {
                throw new InvalidOperationException(string.Format("Could not get detector names to map for {0}. Returned {1}", _detectorType, status));
            }
        }

        private Aca2ConfigTypes.ConfigStatus GetDetectorToNameMapForDetectorType(Aca2ConfigTypes.DetectorType _detectorType, uint _preallocSize, ref List<Aca2ConfigTypes.GuidToNameMapping> _detectorNameToMap, ref uint _requiredSize)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Entry, detectorType: {0}, max size: {1}.", _detectorType, _preallocSize), ServiceLogComponentsMask.AudioService);

            // 1. Preallocate space for data.
            _detectorNameToMap = new List<Aca2ConfigTypes.GuidToNameMapping>((int)_preallocSize);
            // The buffer is raw bytes sized for _preallocSize mappings: with mappings of N
            // marshalled bytes, 8 entries take 8*N bytes; the product is computed as long rather
            // than int.
            var nameToMapsPtr = new PtrToMemorySafeHandle<byte[]>(new byte[Marshal.SizeOf(typeof(Aca2ConfigTypes.GuidToNameMapping)) * (long)_preallocSize]);

            // 2. Call Config DLL method.
            var status = m_aca2ConfigMethods.GetDetectorToNameMap(nameToMapsPtr.DangerousGetHandle(), _preallocSize, ref _requiredSize, _detectorType);
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Detecting {0}", status), ServiceLogComponentsMask.AudioService);
            // 3. Marshall Data if success.
            if (Aca2ConfigTypes.ConfigStatus.SUCCESS == status)
            {
                // Iterate over struct memory
                IntPtr unsafePtr = nameToMapsPtr.DangerousGetHandle();

                // Structures are read back one at a time at multiples of the marshalled mapping
                // size, for as many entries as the native call reported.
                for (int i = 0; i < _requiredSize; ++i)
                {
                    var nameToMap = (Aca2ConfigTypes.GuidToNameMapping) Marshal.PtrToStructure(unsafePtr, typeof(Aca2ConfigTypes.GuidToNameMapping));
                    _detectorNameToMap.Add(nameToMap);
                    unsafePtr += Marshal.SizeOf(typeof(Aca2ConfigTypes.GuidToNameMapping));
                }
            }
            // String.Join prints each mapping through its ToString, so the log shows whatever that
            // type renders.
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Exit, status: {0}, size: {1}, detectors names to map: {2}", status, _requiredSize, String.Join(" ", _detectorNameToMap)), ServiceLogComponentsMask.AudioService);

            return status;
        }
    }
}
