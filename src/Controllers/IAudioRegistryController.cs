/*
 * Contract for reading and writing the service's settings, with one getter per setting returning a
 * bool, int, string or enum, plus a few setters. PP DLL configuration options come back through
 * three ref strings. GetRegistryOptions has two forms: one returns the setup configuration, and
 * the other fills it by ref and reports an eWoVSetupErrorCodes value. SetRegistryOptions writes a
 * configuration back and reports the same kind of code.
 */
using CalrinoAudioTypes;
using MiteRia.Logger;

namespace MiteRia.Controllers
{
    public interface IAudioRegistryController
    {
        bool GetIgnoreStartupConditions();
        int GetWovChannelNumber();
        void GetPpDllConfigurationOptions(ref string _ppDllConfigurationFile, ref string _ppDllOutputFile, ref string _ppDllEventName);
        string GetPpDllName(ref bool _isDefault);
        string GetVerificationDllPath();
        string GetPpDllVendor();
        string GetSecondStagePpConfigurationFilePath();
        string GetWovArtifactsDirectoryPath();
        bool GetPreinstalledWoVDriverMode();
        IntelWovSetupConfiguration GetRegistryOptions();
        eWoVSetupErrorCodes GetRegistryOptions(ref IntelWovSetupConfiguration _wovAppConfiguration);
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
        bool GetDspBlobDumpEnable();
        bool GetDvFileDumpEnable();
        /// <summary>
        /// Unlike the int settings, the HPAL dump value is a byte, limited to 0-255.
        /// </summary>
        byte GetHpalFilesDumpValue();
        int GetHpalAlignmentOffset();
        void SetPpDllConfigNodePath(string _ppDllConfigNodePath);
        void SetPreinstalledWoVDriverMode(bool _mode);
        bool GetDoNotConfigureWovOnReference();
        bool Get24BitSupport();
        bool GetUseRpc();
        bool GetDoNotUpdateMicArrayGeo();
        string GetMicselConfigPath();
        string GetCortanaLanguage();
        eWoVSetupErrorCodes SetRegistryOptions(IntelWovSetupConfiguration _wovAppConfiguration);
    }
}
