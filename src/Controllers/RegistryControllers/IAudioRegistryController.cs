/*
 * Gives typed access to the service's stored settings, one getter per value. These cover paths for
 * libraries, configurations, models and dumps; logging levels and masks; feature flags; and
 * numeric tuning such as delays, timeouts and offsets. SetPreinstalledWoVDriverMode is the only
 * method named as a setter, and it pairs with its getter.
 */
using MiteRia.Logger;
using MiteRia.DataTypes;

namespace MiteRia.Controllers.RegistryControllers
{
    public interface IAudioRegistryController
    {
        bool GetIgnoreStartupConditions();
        int GetWovChannelNumber();
        /// <summary>
        /// The ref flag lets the call return a second result alongside the library name.
        /// </summary>
        string GetPpDllName(ref bool _isDefault);
        string GetVerificationDllPath();
        string GetPpDllConfigurationFilePath();
        string GetSecondStagePpConfigurationFilePath();
        bool GetPreinstalledWoVDriverMode();
        string GetDspBlobPath();
        int GetServiceLogLevel();
        ServiceLogComponentsMask GetServiceLogComponentsMask();
        bool GetLoggingToFileEnabled();
        bool GetUseDetectionMode();
        int GetOverrideOnsetBufferSize();
        string GetTheInitialStartupCmdScriptFilepath();
        int GetWovLogLevel();
        int GetWovLogComponentMask();
        bool GetKpdStatisticsEnable();
        int GetKpdStatisticsInterval();
        int GetProcessMemoryMultiplier();
        bool GetDvFileDumpEnable();
        byte GetHpalFilesDumpValue();
        int GetHpalAlignmentOffset();
        void SetPreinstalledWoVDriverMode(bool _mode);
        bool GetDoNotConfigureWovOnReference();
        bool GetNotificationQueueSupport();
        int GetCortanaRearmTimeout();
        bool GetUseRpc();
        int GetStartupDelay();
        bool GetDoNotUpdateMicArrayGeo();
        bool GetMaskMicrophoneArrayProperty();
        string GetMicselConfigPath();
        string GetCortanaLanguage();
        string GetWovModelsPath();
        string GetServiceBaseDir();
        string GetSpeechIpApiMultiPaConfigurationFile();
        string GetSpeechIpApiMultiPaBasePath();
        bool GetForceSingleVa2ndStageConfig();
        bool EnableDebugAsserts();
        bool GetDumpGetBufferAudioSnippets();
        int GetEndpointMigrationErrorNotificationDelay();
        /// <summary>
        /// Reads the WoV setup the user and installer stored; a missing master enable value means
        /// the setup was never stored.
        /// </summary>
        CalrinoAudioTypes.eWoVSetupErrorCodes GetRegistryOptions(ref IntelWovSetupConfiguration _wovAppConfiguration);
        /// <summary>
        /// Overload that returns the setup configuration directly, instead of filling a ref
        /// argument and returning an error code.
        /// </summary>
        IntelWovSetupConfiguration GetRegistryOptions();
        bool Get24BitSupport();
        WovMode GetWovMode();
        bool GetDspBlobDumpEnable();
        /// <summary>
        /// Fills three strings by ref in one call: the configuration file, the output file and the
        /// event name.
        /// </summary>
        void GetPpDllConfigurationOptions(ref string _ppDllConfigurationFile, ref string _ppDllOutputFile, ref string _ppDllEventName);
    }
}
