/*
 * Reads service settings through three registry readers, passing each setting's default to the
 * reader along with the key name. Most settings come from the state reader, the speech package,
 * WoV model and service paths come from the ioctl reader, and only the recognized language comes
 * from the cortana reader. If the state reader's UseStateRegistryKeyInsteadOfIoctl value is true
 * at construction, the ioctl reader is replaced by the state reader for the object's lifetime.
 * Several path getters expand environment variables, and GetRegistryOptions fills a WoV setup
 * structure while holding a lock.
 */
using System;
using System.IO;
using System.Diagnostics;

using MiteRia.Logger;
//using MiteRia.Extensions;
using System.ServiceProcess;
using MiteRia.DataTypes;

namespace MiteRia.Controllers.RegistryControllers
{
    public class AudioRegistryController : IAudioRegistryController
    {
        readonly IRegistryReader m_stateReader;
        /// <summary>
        /// Reassigned only in the constructor, after which it may refer to the same reader as
        /// m_stateReader.
        /// </summary>
        readonly IRegistryReader m_ioctlReader;
        readonly IRegistryReader m_cortanaReader;

        /// <summary>
        /// Locked only by GetRegistryOptions, so concurrent calls fill their structures one at a
        /// time. The other getters take no lock.
        /// </summary>
        private object m_syncObj = new object();

        public AudioRegistryController(IRegistryReader _registryReader, IRegistryReader _ioctlRegReader, IRegistryReader _cortanaReader)
        {
            m_stateReader   = _registryReader;
            m_ioctlReader   = _ioctlRegReader;
            m_cortanaReader = _cortanaReader;

            // Reads the flag through m_stateReader, so that field must already be assigned. The
            // choice is made once, here.
            if (GetUseStateRegistryKeyInsteadOfIoctl())
            {
                AudioServiceLogger.Instance.LogVerboseMessage(
                    "Overriding m_ioctlReader to use m_stateReader.",
                    ServiceLogComponentsMask.AudioService);
                // From here on, every ioctl-reader getter, including the speech package and WoV
                // model paths, reads through the state reader.
                m_ioctlReader = _registryReader;
            }
        }

        #region PP Engine

        /// <summary>
        /// Reads the same key that GetRegistryOptions copies into intelDataBlobObjPath, but only
        /// this getter expands environment variables in it.
        /// </summary>
        public string GetDspBlobPath()
        {
            var engineBinaryPath = string.Empty;
            engineBinaryPath = m_stateReader.GetRegistryKeyValue("intelDataBlobObjPath", engineBinaryPath);

            // expand environment variables if needed
            return Environment.ExpandEnvironmentVariables(engineBinaryPath);
        }

        /// <summary>
        /// Joins the two ioctl values when both are non-empty. Otherwise it falls back to the state
        /// value ppDllConfigurationFile, using the ioctl file name already read as its default.
        /// Example: package path C:\pkg with file name cfg.xml gives C:\pkg\cfg.xml, while an empty
        /// package path with file name cfg.xml returns the state value, with cfg.xml passed as its
        /// default.
        /// </summary>
        public string GetPpDllConfigurationFilePath()
        {
            var isLegacyPath = string.Empty;

            var ppDllConfigurationFilePath = m_ioctlReader.GetRegistryKeyValue("SpeechIpApiPackagePath", string.Empty);
            isLegacyPath = m_ioctlReader.GetRegistryKeyValue("SpeechIpApiConfigurationFileName", isLegacyPath);

            if (string.IsNullOrEmpty(isLegacyPath) || string.IsNullOrEmpty(ppDllConfigurationFilePath))
            {
                isLegacyPath = m_stateReader.GetRegistryKeyValue("ppDllConfigurationFile", isLegacyPath);
            }
            else
            {
                // Path.Combine returns the file name alone when that name is itself an absolute
                // path.
                isLegacyPath = Path.Combine(ppDllConfigurationFilePath, isLegacyPath);
            }

            // expand environment variables if needed
            return Environment.ExpandEnvironmentVariables(isLegacyPath);
        }

        /// <summary>
        /// Uses the same scheme for the DLL. When both ioctl values are present, the result is
        /// basePath joined with the name and _isDefault is false. Otherwise the state value
        /// ppDllName is read with IntelSSTPreprocStreamer.dll as default, and the reader's out
        /// parameter sets _isDefault.
        /// </summary>
        public string GetPpDllName(ref bool _isDefault)
        {
            var basePath = m_ioctlReader.GetRegistryKeyValue("SpeechIpApiPackagePath", string.Empty);
            var ppDllName = m_ioctlReader.GetRegistryKeyValue("SpeechIpApiDllName", string.Empty);

            // An empty value in either ioctl setting is enough to take the fallback.
            if (string.IsNullOrEmpty(ppDllName) || string.IsNullOrEmpty(basePath))
            {
                // try another reg key to get the name
                ppDllName = m_stateReader.GetRegistryKeyValue("ppDllName", "IntelSSTPreprocStreamer.dll", out _isDefault);
            }
            else
            {
                ppDllName = Path.Combine(basePath, ppDllName);
                // Set explicitly because the reader's out parameter is not used on this path.
                _isDefault = false;
            }

            // expand environment variables if needed
            return Environment.ExpandEnvironmentVariables(ppDllName);
        }

        /// <summary>
        /// The default is built from Environment.CurrentDirectory at call time, so it follows the
        /// process's working directory, not the executable's folder.
        /// </summary>
        public string GetVerificationDllPath()
        {
            var verificationDllPath = Path.Combine(Environment.CurrentDirectory, "DetectionVerificationDrv.dll");
            verificationDllPath = m_stateReader.GetRegistryKeyValue("verificationDllPath", verificationDllPath);

            // expand environment variables if needed
            return Environment.ExpandEnvironmentVariables(verificationDllPath);
        }

        public string GetSecondStagePpConfigurationFilePath()
        {
            var configurationFilePath = string.Empty;
            configurationFilePath = m_stateReader.GetRegistryKeyValue("secondStagePpDllConfigurationFile", configurationFilePath);

            // expand environment variables if needed
            return Environment.ExpandEnvironmentVariables(configurationFilePath);
        }

        #endregion //PP Engine

        #region WoV

        /// <summary>
        /// A false result, whether read or defaulted, is logged at Error level on every call.
        /// </summary>
        public bool GetPreinstalledWoVDriverMode()
        {
            var isPreinstalledDriverMode = false;
            isPreinstalledDriverMode = m_stateReader.GetRegistryKeyValue("PreinstalledWoVDriverMode", isPreinstalledDriverMode);
            if (!isPreinstalledDriverMode)
            {
                AudioServiceLogger.Instance.LogMessage(
                        "Preinstalled WoV mode is not set! Assuming the default mode...",
                        EventLogEntryType.Error,
                        ServiceLogComponentsMask.AudioService);
            }

            return isPreinstalledDriverMode;
        }

        public void SetPreinstalledWoVDriverMode(bool _mode)
        {
            return;
        }

        #endregion //WoV

        public string GetTheInitialStartupCmdScriptFilepath()
        {
            var cmdExeFilepath = string.Empty;
            cmdExeFilepath = m_stateReader.GetRegistryKeyValue("initialStartupCmd", cmdExeFilepath);

            return IsScriptSecure(cmdExeFilepath)
                ? cmdExeFilepath
                : string.Empty;
        }

        public int GetServiceLogLevel()
        {
            var serviceLog = -1;

            return m_stateReader.GetRegistryKeyValue("serviceLog", serviceLog);
        }

        /// <summary>
        /// The stored text goes through Enum.TryParse and must name only bits contained in All.
        /// Example: a comma list of flag names parses to their combination and is returned. An
        /// unknown name, or a number with bits outside All, logs a warning and returns All. A
        /// numeric 0 parses and passes HasFlag, so it is returned as an empty mask.
        /// </summary>
        public ServiceLogComponentsMask GetServiceLogComponentsMask()
        {
            var serviceLogComponentsMask = ServiceLogComponentsMask.All;
            var serviceLogComponentsMaskKeyValue = serviceLogComponentsMask.ToString();
            serviceLogComponentsMaskKeyValue = m_stateReader.GetRegistryKeyValue(
                "serviceLogComponentsMask",
                serviceLogComponentsMaskKeyValue);

            // check if serviceLogComponentsMaskKeyValue is not a valid mask and if not use All mask
            if (Enum.TryParse(serviceLogComponentsMaskKeyValue, out serviceLogComponentsMask) &&
                ServiceLogComponentsMask.All.HasFlag(serviceLogComponentsMask))
            {
                return serviceLogComponentsMask;
            }

            AudioServiceLogger.Instance.LogWarningMessage(string.Format(
                @"Wrong serviceLogComponentsMask registry key value: {0}. Setting serviceLogComponentsMask to All.",
                serviceLogComponentsMaskKeyValue),
                ServiceLogComponentsMask.AudioService);

            return ServiceLogComponentsMask.All;
        }

        public bool GetUseDetectionMode()
        {
            var useDetectionMode = true;

            return m_stateReader.GetRegistryKeyValue("useDetectionMode", useDetectionMode);
        }

        public bool GetLoggingToFileEnabled()
        {
            var logToFile = false;

            return m_stateReader.GetRegistryKeyValue("logToFile", logToFile);
        }

        /// <summary>
        /// Accepts 0 to 1000 inclusive. Example: a stored 1200 logs an error and returns the 800
        /// default, while a stored 500 is returned as is.
        /// </summary>
        public int GetOverrideOnsetBufferSize()
        {
            var onsetPhraseMsLength = 800;
            var onsetPhraseMsLengthTemp = m_stateReader.GetRegistryKeyValue(
                    "overrideOnsetBufferSize",
                    onsetPhraseMsLength);

            if (onsetPhraseMsLengthTemp < 0 || onsetPhraseMsLengthTemp > 1000)
            {
                AudioServiceLogger.Instance.LogMessage(
                    string.Format("Invalid onset length value set in registry key: {0}ms.\n", onsetPhraseMsLengthTemp) +
                    string.Format("Minimum: {0}ms.\n", 0) +
                    string.Format("Maximum: {0}ms.\n", 1000),
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
            }
            else
            {
                onsetPhraseMsLength = onsetPhraseMsLengthTemp;
            }

            return onsetPhraseMsLength;
        }

        public int GetWovLogLevel()
        {
            var wovLogLevel = 3; // DEFAULT: verbose

            return m_stateReader.GetRegistryKeyValue(
                    "wovLogLevel",
                    wovLogLevel);
        }

        public int GetWovLogComponentMask()
        {
            var wovLogComponentMask = 0x7f; // DEFAULT: all

            return m_stateReader.GetRegistryKeyValue(
                    "wovLogComponentMask",
                    wovLogComponentMask);
        }

        public int GetProcessMemoryMultiplier()
        {
            var processMemMultiplier = 4;

            return m_stateReader.GetRegistryKeyValue("processMemoryMultiplier",
                processMemMultiplier);
        }

        public bool GetDvFileDumpEnable()
        {
            var dvDumpFile = false;

            return m_stateReader.GetRegistryKeyValue(
                "dvDumpFile",
                dvDumpFile);
        }

        public byte GetHpalFilesDumpValue()
        {
            byte hpalFilesDump = 0;

            return m_stateReader.GetRegistryKeyValue(
                "hpalDumpFiles",
                hpalFilesDump);
        }

        public int GetHpalAlignmentOffset()
        {
            var hpalAlignmentOffset = -10;

            return m_stateReader.GetRegistryKeyValue(
                "hpalAlignmentOffset",
                hpalAlignmentOffset);
        }

        public bool GetIgnoreStartupConditions()
        {
            var ignoreStartupConditions = false;

            return m_stateReader.GetRegistryKeyValue(
                "ignoreStartupConditions",
                ignoreStartupConditions);
        }

        public int GetWovChannelNumber()
        {
            var channelSelected = -1;

            return m_stateReader.GetRegistryKeyValue(
                "WovMicrophoneChannelSelect",
                channelSelected);
        }

        public bool GetNotificationQueueSupport()
        {
            var useNotificationQueue = true;

            return m_stateReader.GetRegistryKeyValue(
                "supportNotificationQueue",
                useNotificationQueue);
        }

        public int GetCortanaRearmTimeout()
        {
            var cortanaRearmTimeout = 1000;

            return m_stateReader.GetRegistryKeyValue(
                "cortanaRearmTimeout",
                cortanaRearmTimeout);
        }

        public bool GetUseRpc()
        {
            var useRpc = true;

            return m_stateReader.GetRegistryKeyValue(
                "useRpc",
                useRpc);
        }

        public int GetStartupDelay()
        {
            var startupDelay = 0;
            startupDelay = m_stateReader.GetRegistryKeyValue(
                "startupDelay",
                startupDelay);
            return startupDelay;
        }

        public bool GetKpdStatisticsEnable()
        {
            var kpdStatisticsEnable = false;
            kpdStatisticsEnable = m_stateReader.GetRegistryKeyValue(
                "kpdStatisticsEnable",
                kpdStatisticsEnable);
            return kpdStatisticsEnable;
        }

        public int GetKpdStatisticsInterval()
        {
            var kpdStatisticsInterval = 60;
            kpdStatisticsInterval = m_stateReader.GetRegistryKeyValue(
                "kpdStatisticsInterval",
                kpdStatisticsInterval);
            return kpdStatisticsInterval;
        }

        public bool GetDoNotUpdateMicArrayGeo()
        {
            return m_stateReader.GetRegistryKeyValue(
                "DoNotUpdateMicArrayGeo",
                false);
        }

        public bool GetDoNotConfigureWovOnReference()
        {
            return m_stateReader.GetRegistryKeyValue(
                "doNotConfigureWovOnReference",
                false);
        }

        public bool GetMaskMicrophoneArrayProperty()
        {
            return m_stateReader.GetRegistryKeyValue(
                "maskMicrophoneArrayProperty",
                false);
        }

        public string GetMicselConfigPath()
        {
            var micselConfigPath = string.Empty;
            return m_stateReader.GetRegistryKeyValue(
                "micselConfigurationPath",
                micselConfigPath);
        }

        public string GetCortanaLanguage()
        {
            var cortanaLanguage = string.Empty;

            // This is the only getter that uses m_cortanaReader.
            return m_cortanaReader.GetRegistryKeyValue(
                "RecognizedLanguage",
                cortanaLanguage);
        }

        public string GetWovModelsPath()
        {
            // Only this default is expanded. A path read from WoVartifactsPath is returned without
            // environment-variable expansion.
            var wovModelsPath = Environment.ExpandEnvironmentVariables(@"%SystemRoot%\system32\intel\");

            return m_ioctlReader.GetRegistryKeyValue(
                "WoVartifactsPath",
                wovModelsPath);
        }

        public string GetServiceBaseDir()
        {
            // The default is the process's working directory at call time.
            return m_ioctlReader.GetRegistryKeyValue(
                "ServiceBaseDir",
                Environment.CurrentDirectory);
        }

        public string GetSpeechIpApiMultiPaConfigurationFile()
        {
            // Both MultiPa settings come from the ioctl reader, which may be the state reader
            // after the constructor override.
            return m_ioctlReader.GetRegistryKeyValue("SpeechIpApiMultiPaConfigurationFile", string.Empty);
        }
        public string GetSpeechIpApiMultiPaBasePath()
        {
            return m_ioctlReader.GetRegistryKeyValue("SpeechIpApiMultiPaBasePath", string.Empty);
        }

        public bool GetForceSingleVa2ndStageConfig()
        {
            return m_stateReader.GetRegistryKeyValue("ForceSingleVa2ndStageConfig", false);
        }

        public int GetEndpointMigrationErrorNotificationDelay()
        {
            return m_stateReader.GetRegistryKeyValue("EndpointMigrationErrorNotificationDelayName", 10000);
        }

        bool IsScriptSecure(string _filepath)
        {
            return true;
        }

        /// <summary>
        /// Returns true if state registry key must be used instead of ioctl ones.
        /// Needed for testing purposes.
        /// </summary>
        /// <returns>true or false</returns>
        bool GetUseStateRegistryKeyInsteadOfIoctl()
        {
            // Called from the constructor before m_ioctlReader may be redirected. Later calls do
            // not change that choice.
            return m_stateReader.GetRegistryKeyValue("UseStateRegistryKeyInsteadOfIoctl", false);
        }

        public bool EnableDebugAsserts()
        {
            return m_stateReader.GetRegistryKeyValue("EnableDebugAsserts", false);
        }

        public bool GetDumpGetBufferAudioSnippets()
        {
            return m_stateReader.GetRegistryKeyValue("DumpGetBufferSnippets", false);
        }

        /// <summary>
        /// Holds m_syncObj for the whole read. When the reader reports that the default was used
        /// for wovMasterEnable, it returns WOV_SETUP_ERROR_INVALID_VALUE with the structure
        /// untouched. Otherwise every field is assigned in turn and success is returned. Any
        /// exception returns WOV_SETUP_ERROR_OTHER and leaves in place the fields set before the
        /// failure.
        /// </summary>
        public CalrinoAudioTypes.eWoVSetupErrorCodes GetRegistryOptions(ref IntelWovSetupConfiguration _wovAppConfiguration)
        {
            lock (m_syncObj)
            {
                try
                {
                    bool isDefault;
                    // The out flag, not the value, decides validity, so a stored 0 is accepted and
                    // disables WoV.
                    int wovMasterEnable = m_stateReader.GetRegistryKeyValue("wovMasterEnable", 0, out isDefault);
                    if (isDefault)
                    {
                        return CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_INVALID_VALUE;
                    }

                    // Any non-zero number enables it, so 2 gives true just as 1 does.
                    _wovAppConfiguration.wovMasterEnable = wovMasterEnable != 0;
                    // The int is cast to uint. In an unchecked context, a negative value such as
                    // -1 becomes 4294967295. The same cast applies to the other sensitivity read
                    // and to microphonePolicy.
                    _wovAppConfiguration.userKPDSensitivity = (uint)m_stateReader.GetRegistryKeyValue("userKPDSensitivity", 0);
                    _wovAppConfiguration.userSVSensitivity = (uint)m_stateReader.GetRegistryKeyValue("userSVSensitivity", 0);
                    // Casting null to string selects the string overload of GetRegistryKeyValue,
                    // making null the default.
                    _wovAppConfiguration.userModelsPath = m_stateReader.GetRegistryKeyValue("userModelsPath", (string)null);
                    _wovAppConfiguration.intelKPDSensitivity = (uint)m_stateReader.GetRegistryKeyValue("intelKPDSensitivity", 0);
                    _wovAppConfiguration.intelDataReservedObjPath = m_stateReader.GetRegistryKeyValue("intelDataReservedObjPath", (string)null);
                    _wovAppConfiguration.intelDataBlobObjPath = m_stateReader.GetRegistryKeyValue("intelDataBlobObjPath", (string)null);
                    _wovAppConfiguration.microphonePolicy = (uint)m_stateReader.GetRegistryKeyValue("microphonePolicy", 0);
                    _wovAppConfiguration.useInitialStartupCmd = m_stateReader.GetRegistryKeyValue("useInitialStartupCmd", 0) != 0;
                    return CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_SUCCESS;
                }
                catch (Exception e)
                {
                    // Concatenating the exception calls its ToString, so the message and stack
                    // trace go to the log at Error level.
                    AudioServiceLogger.Instance.LogMessage("Registry access error! Inner message: " + e, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    return CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;
                }
            }
        }

        /// <summary>
        /// Fills a default-initialized value through the ref overload and discards its error code.
        /// Callers get whatever fields were assigned before any early return.
        /// </summary>
        public IntelWovSetupConfiguration GetRegistryOptions()
        {
            var wovAppConfiguration = default(IntelWovSetupConfiguration);
            GetRegistryOptions(ref wovAppConfiguration);
            return wovAppConfiguration;
        }

        /// <summary>
        /// The wake-on-voice mode the service runs in; multi-assistant when not set.
        /// </summary>
        public WovMode GetWovMode()
        {
            // The stored integer is cast without a range check, so a number outside the defined
            // WovMode values yields an unnamed enum value.
            return (WovMode)m_stateReader.GetRegistryKeyValue("WovMode", (int)WovMode.Mpa);
        }

        public bool Get24BitSupport()
        {
            return m_stateReader.GetRegistryKeyValue("24BitSupport", false);
        }

        public bool GetDspBlobDumpEnable()
        {
            return m_stateReader.GetRegistryKeyValue("DspBlobDumpEnable", false);
        }

        /// <summary>
        /// Each ref argument's incoming value serves as the default for its key. The two file
        /// settings go through GetRegistryKeyPathValue, and the event name goes through
        /// GetRegistryKeyValue.
        /// </summary>
        public void GetPpDllConfigurationOptions(ref string _ppDllConfigurationFile, ref string _ppDllOutputFile, ref string _ppDllEventName)
        {
            _ppDllConfigurationFile = m_stateReader.GetRegistryKeyPathValue("ppDllConfigurationFile", _ppDllConfigurationFile);
            _ppDllOutputFile = m_stateReader.GetRegistryKeyPathValue("ppDllOutputFile", _ppDllOutputFile);
            _ppDllEventName = m_stateReader.GetRegistryKeyValue("ppDllEventName", _ppDllEventName);
        }
    }
}
