/*
 * Reads and writes the wake-on-voice service settings stored as values under the HKLM Config key
 * of the service node, through static methods that each open the key, convert the raw values and
 * dispose the key again. Every public method holds the shared lock object while it touches the
 * registry, and the private helpers that touch the registry run inside a caller's lock.
 * Preprocessing DLL settings may live on another registry node whose path is stored in Config, and
 * the configuration read falls back to Config when that node fails validation. The startup script
 * path is returned only after the file's ACL is checked against the identities that may modify the
 * Config key, which are computed once and cached. Several getters turn failures into an error
 * code, -1 or a default, while the preprocessing DLL and driver mode accessors let exceptions
 * reach the caller.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using IntelEventLogger = MiteRia.Logger.AudioServiceLogger;

namespace MiteRia
{
    /// <summary>
    /// Holds no instance state; all members are static, and m_syncObj and the cached m_allowedGoups
    /// list are shared by every caller in the process.
    /// </summary>
    class WOVRegistryControler
    {
        /// <summary>
        /// Allowed microphonePolicy values; SetRegistryOptions rejects any policy above
        /// MicPolicyMaxValue, so only 0 and 1 can be stored through it.
        /// </summary>
        enum eMicPolicy : uint
        {
            DefaultMic      = 0x0000,
            DefaultMicPlus  = 0x0001,
            MicPolicyMaxValue = 0x0001
        }

        private const uint   SensitivityMaxValue   = 0x2000;

        /// <summary>
        /// An identity whose effective rights on the Config key include either of these is added to
        /// the allowed list and is skipped when the startup script's ACL is checked.
        /// </summary>
        private const RegistryRights       ModifyRegRights         = RegistryRights.SetValue | RegistryRights.ChangePermissions;
        /// <summary>
        /// If any identity outside the allowed list effectively holds even one of these rights on
        /// the startup script, IsScriptSecure rejects the script.
        /// </summary>
        private const FileSystemRights     ScriptDeniedRights      = FileSystemRights.WriteData | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership;
        /// <summary>
        /// Filled by SetGroupsThatHaveAccessToRegistry on the first script check and rebuilt only
        /// while it is null or empty, so later ACL changes on the Config key are not picked up
        /// within the same process.
        /// </summary>
        private static List<SecurityIdentifier>     m_allowedGoups          = null;

        /// <summary>
        /// Service key under HKLM; its Config subkey holds the values this class reads, apart from
        /// the Nuance defaults and a redirected preprocessing node.
        /// </summary>
        public const string   RegistryNodePath        = @"SYSTEM\CurrentControlSet\Services\MiteRia";
        public const string   SettingsNodeName        = @"Config";

        public const string   SettingsNodePath        = RegistryNodePath + @"\" + SettingsNodeName;
        public const string   InitialStartupCmdValueName = "initialStartupCmd";
        public const string   ServiceLogValueName     = "serviceLog";
        public const string   WoVLibLogValueName      = "dectectionLog";


        //IntelInitialStartup.bat
        private const string   InitialStartupCmdScriptFilename = @"IntelInitialStartup.bat";

        /// <summary>
        /// Name of the Config value holding an alternative registry path for the preprocessing DLL
        /// settings; when it is empty or equals SettingsNodePath, Config itself is used.
        /// </summary>
        private const string   PpDllRegConfigurationNodeName = "ppDllConfigurationRegNodePath";

        private const string   PpDllNameRegKey = "ppDllName";

        /// <summary>
        /// Separate HKLM node, read only by GetNuanceDefaultValues.
        /// </summary>
        private const string   NunaceSoftwareRegNode = @"Software\Nuance\Intel";

        private const string   NunaceSpeechPreprocessingKey    = "SpeechPreprocessing";
        private const string   NunacePreprocessingVendorKey    = "PreprocessingVendor";

        private const string   PreinstalledWoVDriverMode       = "PreinstalledWoVDriverMode";

        // Read registry and return if Windows On Voice value is enabled in the registry
        //
        public static CalrinoAudioTypes.eWoVSetupErrorCodes IsWovEnabled(out bool _isWovSupported)
        {
            CalrinoAudioTypes.eWoVSetupErrorCodes ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;

            lock (m_syncObj)
            {
                try
                {
                    // If the key is missing, OpenSubKey returns null and the following GetValue
                    // throws, which the catch turns into false with WOV_SETUP_ERROR_OTHER.
                    using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                    {
                        object wovMasterEnable = settingsSubKey.GetValue("wovMasterEnable");

                        if (wovMasterEnable != null)
                        {
                            // The unboxing cast requires a DWORD value; any other registry type
                            // throws into the catch. Any nonzero number, for example 2, counts as
                            // enabled.
                            _isWovSupported = (int)wovMasterEnable == 0 ? false : true;
                            ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_SUCCESS;
                        }
                        else
                        {
                            // A missing value is not reported as plain disabled: the flag is false
                            // but the result is WOV_SETUP_ERROR_OTHER rather than success.
                            _isWovSupported = false;
                            ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;
                        }
                    }

                }
                catch (Exception)
                {
                    _isWovSupported = false;
                    ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;
                }
            }

            return ret;
        }

        // Read registry and return the spotting options
        //
        public static CalrinoAudioTypes.eWoVSetupErrorCodes GetRegistryOptions(ref IntelWovSetupConfiguration _wovAppConfiguration)
        {
            CalrinoAudioTypes.eWoVSetupErrorCodes ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;

            lock (m_syncObj)
            {
                try
                {
                    using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                    {
                        // wovMasterEnable acts as a presence marker: without it nothing is read,
                        // the configuration is left untouched and WOV_SETUP_ERROR_INVALID_VALUE is
                        // returned.
                        object wovMasterEnable = settingsSubKey.GetValue("wovMasterEnable");

                        if (wovMasterEnable != null)
                        {
                            _wovAppConfiguration.wovMasterEnable        = (int)wovMasterEnable == 0 ? false : true;
                            // DWORDs come back boxed as int, so each value is unboxed to int and
                            // then reinterpreted as uint; a stored -1 becomes 0xFFFFFFFF. A
                            // missing value unboxes null and throws, reported as
                            // WOV_SETUP_ERROR_OTHER after the earlier fields were already
                            // assigned.
                            _wovAppConfiguration.userKPDSensitivity     = (uint)(int)settingsSubKey.GetValue("userKPDSensitivity") ;
                            _wovAppConfiguration.userSVSensitivity      = (uint)(int)settingsSubKey.GetValue("userSVSensitivity");
                            // String casts accept null, so a missing path value leaves the field
                            // null without failing.
                            _wovAppConfiguration.userModelsPath         = (string)settingsSubKey.GetValue("userModelsPath");

                            _wovAppConfiguration.intelKPDSensitivity    = (uint)(int)settingsSubKey.GetValue("intelKPDSensitivity");
                            _wovAppConfiguration.intelDataReservedObjPath = (string)settingsSubKey.GetValue("intelDataReservedObjPath");
                            _wovAppConfiguration.intelDataBlobObjPath   = (string)settingsSubKey.GetValue("intelDataBlobObjPath");

                            _wovAppConfiguration.microphonePolicy       = (uint)(int)settingsSubKey.GetValue("microphonePolicy");

                            _wovAppConfiguration.useInitialStartupCmd   = ((int)settingsSubKey.GetValue("useInitialStartupCmd")) == 0 ? false : true;


                            ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_SUCCESS;
                        }
                        else
                        {
                            ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_INVALID_VALUE;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the full exception text, including the stack trace, at Error level
                    // before returning the generic failure.
                    IntelEventLogger.Instance.LogMessage("Registry access error! Inner message: " + ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
                    ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;
                }
            }

            return ret;
        }

        /// <summary>
        /// Resolves the preprocessing node the same way as GetPpDllConfigurationOptions and returns
        /// its ppDllVendor string, null when that value is absent; with no try block, a missing key
        /// surfaces to the caller as an exception.
        /// </summary>
        public static string GetPpDllVendor()
        {
            string ret = "";
            lock (m_syncObj)
            {
                string ppDllConfigNodePathstr = SettingsNodePath;

                using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                {
                    string ppDllConfigRegstr = (string)settingsSubKey.GetValue(PpDllRegConfigurationNodeName);

                    // Redirect only when the stored path is non-empty and differs from the
                    // default; here the redirected node is opened without the validation the
                    // configuration read applies.
                    if (!string.IsNullOrEmpty(ppDllConfigRegstr) && SettingsNodePath != ppDllConfigRegstr)
                    {
                        ppDllConfigNodePathstr = ppDllConfigRegstr;
                    }
                }

                using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(ppDllConfigNodePathstr, false))
                {
                    ret = (string)settingsSubKey.GetValue("ppDllVendor");
                }
            }
            return ret;
        }

        /// <summary>
        /// Fills the three ref strings from the resolved preprocessing node, checked by
        /// PpDllConfigGetAndValidate.
        /// </summary>
        public static void GetPpDllConfigurationOptions(ref string _ppDllConfigurationFile, ref string _ppDllOutputFile, ref string _ppDllEventName)
        {
            lock (m_syncObj)
            {
                string ppDllConfigNodePathstr = SettingsNodePath;

                using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                {
                    string ppDllConfigRegstr = (string)settingsSubKey.GetValue(PpDllRegConfigurationNodeName);

                    if (!string.IsNullOrEmpty(ppDllConfigRegstr) && SettingsNodePath != ppDllConfigRegstr)
                    {
                        ppDllConfigNodePathstr = ppDllConfigRegstr;
                    }
                }

                // Try to get DLL config via the supplied configuration node. This could be the default one or a predefined OEM vendor specified
                // Upon any error fallback to the default one as a backup
                //
                try
                {
                    PpDllConfigGetAndValidate(ref _ppDllConfigurationFile, ref _ppDllOutputFile, ref _ppDllEventName, ppDllConfigNodePathstr);
                }
                catch (Exception ex)
                {
                    IntelEventLogger.Instance.LogMessage("Invalid PP DLL configuration path! Inner message: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                    
                    // Second attempt against Config itself; if this also fails, the exception is
                    // not caught here and reaches the caller, with the ref arguments holding
                    // whatever this read assigned.
                    PpDllConfigGetAndValidate(ref _ppDllConfigurationFile, ref _ppDllOutputFile, ref _ppDllEventName, SettingsNodePath);
                }
            }
        }

        /// <summary>
        /// Reads and validates the given node before writing its path to Config; an invalid node
        /// throws before anything is written, so this method never stores a path that failed
        /// validation.
        /// </summary>
        public static void SetPpDllConfigNodePath(string _ppDllConfigNodePath)
        {
            lock (m_syncObj)
            {
                string workDllConfigurationFile = "";
                string workDllOutputFile        = "";
                string workDllEventName         = "";

                //Pre-validation of given DLL config path
                //
                PpDllConfigGetAndValidate(ref workDllConfigurationFile, ref workDllOutputFile, ref workDllEventName, _ppDllConfigNodePath);
                
                // Opening the HKLM key for writing needs permission to modify it; without it
                // OpenSubKey or SetValue throws to the caller.
                using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, true))
                {
                    // Write the DLL config node default is "Config", with OEM it would be
                    // a vendor specific node path
                    settingsSubKey.SetValue(PpDllRegConfigurationNodeName, _ppDllConfigNodePath);

                }
            }
        }

        /// <summary>
        /// Reads the three preprocessing values from the given node into the ref arguments, then
        /// throws on the first rule they break; it takes no lock and relies on its callers holding
        /// m_syncObj.
        /// </summary>
        private static void PpDllConfigGetAndValidate(ref string _ppDllConfigurationFile, ref string _ppDllOutputFile, ref string _ppDllEventName, string _ppDllRegConfigPath)
        {
            using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(_ppDllRegConfigPath, false))
            {
                _ppDllConfigurationFile = (string)settingsSubKey.GetValue("ppDllConfigurationFile");
                _ppDllOutputFile        = (string)settingsSubKey.GetValue("ppDllOutputFile");
                _ppDllEventName         = (string)settingsSubKey.GetValue("ppDllEventName");
            }

            // An empty configuration path passes, because IsFilePathValid treats an empty string
            // as valid, while a null one fails, because FileInfo rejects null inside that check.
            if (false == IsFilePathValid(_ppDllConfigurationFile))
            {
                throw new Exception("Invalid pp dll configuration file path!");
            }
            else if ("" != _ppDllEventName)
            {
                if (false == IsFilePathValid(_ppDllOutputFile))
                {
                    throw new Exception("Invalid pp dll output configuration file path!");
                }

                // Requires the substring Global\ anywhere in the name; for example Global\PpDone
                // passes and Local\PpDone throws.
                if (!_ppDllEventName.Contains("Global\\"))
                {
                    throw new Exception("Invalid pp dll event name!");
                }
            }
            
        }

        /// <summary>
        /// Copies ppDllName from Config into the ref argument, null when the value is absent;
        /// exceptions from a missing key propagate.
        /// </summary>
        public static void GetPpDllName(ref string _ppDllName)
        {
            lock (m_syncObj)
            {
                using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                {
                     _ppDllName = (string)settingsSubKey.GetValue(PpDllNameRegKey);
                }
            }
        }

        public static void GetNuanceDefaultValues(ref bool _speechPreprocessing, ref bool _preprocessingVendor)
        {
            lock (m_syncObj)
            {
                // Both flags start false, so every failure path below yields false rather than the
                // caller's previous values.
                _speechPreprocessing    = false;
                _preprocessingVendor    = false;

                try
                {
                    using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(NunaceSoftwareRegNode, false))
                    {
                        object speechPreprocessing = settingsSubKey.GetValue(NunaceSpeechPreprocessingKey);

                        if (null != speechPreprocessing)
                        {
                            _speechPreprocessing = ((int)speechPreprocessing == 0) ? false : true;
                        }
                        else
                        {
                            IntelEventLogger.Instance.LogMessage("Missing the default speech preprocessing configuration!", System.Diagnostics.EventLogEntryType.Warning);
                        }

                        // The same local is reused for the vendor value.
                        speechPreprocessing = settingsSubKey.GetValue(NunacePreprocessingVendorKey);

                        if (null != speechPreprocessing)
                        {
                            _preprocessingVendor = ((int)speechPreprocessing == 0) ? false : true;
                        }
                        else
                        {
                            // A missing vendor value also clears the speech flag read above, so
                            // speech preprocessing is reported on only when both values exist and
                            // the speech value is nonzero.
                            _speechPreprocessing = false;
                            IntelEventLogger.Instance.LogMessage("Missing the default speech preprocessing configuration!", System.Diagnostics.EventLogEntryType.Warning);
                        }
                    }
                }
                catch (Exception)
                {
                    // Covers a missing Nuance key, where OpenSubKey returns null, and values that
                    // are not DWORDs.
                    _speechPreprocessing = false;
                    _preprocessingVendor = false;

                    IntelEventLogger.Instance.LogMessage("Failed to read the default preprocessing configuration!", System.Diagnostics.EventLogEntryType.Warning);
                }
            }
        }

        // Set registry spotting options
        //
        public static CalrinoAudioTypes.eWoVSetupErrorCodes SetRegistryOptions(IntelWovSetupConfiguration _wovAppConfiguration)
        {
            CalrinoAudioTypes.eWoVSetupErrorCodes ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;

            // All checks run before the lock is taken: an empty file or directory path passes, a
            // non-empty one must name an existing file or directory, and the microphone policy
            // must be 0 or 1.
            if (IsSensitivityValid(_wovAppConfiguration.userKPDSensitivity) == true &&
                IsSensitivityValid(_wovAppConfiguration.userSVSensitivity) == true &&
                IsSensitivityValid(_wovAppConfiguration.intelKPDSensitivity) == true &&
                _wovAppConfiguration.microphonePolicy <= (uint)eMicPolicy.MicPolicyMaxValue &&
                IsFilePathValid(_wovAppConfiguration.intelDataReservedObjPath) == true &&
                IsFilePathValid(_wovAppConfiguration.intelDataBlobObjPath) == true &&
                IsDirPathValid(_wovAppConfiguration.userModelsPath) == true
                )
            {
                lock (m_syncObj)
                {
                    try
                    {
                        // If Config is missing, the key is null and the first SetValue throws,
                        // which is reported as WOV_SETUP_ERROR_OTHER.
                        using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                        {
                            // Booleans are stored as DWORD, which GetRegistryOptions reads back as
                            // zero or nonzero.
                            settingsSubKey.SetValue("wovMasterEnable", _wovAppConfiguration.wovMasterEnable, RegistryValueKind.DWord);
                            settingsSubKey.SetValue("useInitialStartupCmd", _wovAppConfiguration.useInitialStartupCmd, RegistryValueKind.DWord);

                            settingsSubKey.SetValue("microphonePolicy", _wovAppConfiguration.microphonePolicy, RegistryValueKind.DWord);
                            // Sensitivities are cast to Int32 for the DWORD write; a uint above
                            // Int32.MaxValue wraps negative, and the (uint)(int) cast in
                            // GetRegistryOptions restores the original bits.
                            settingsSubKey.SetValue("userKPDSensitivity", (Int32)_wovAppConfiguration.userKPDSensitivity, RegistryValueKind.DWord);
                            settingsSubKey.SetValue("userSVSensitivity", (Int32)_wovAppConfiguration.userSVSensitivity, RegistryValueKind.DWord);
                            settingsSubKey.SetValue("userModelsPath", _wovAppConfiguration.userModelsPath);

                            settingsSubKey.SetValue("intelKPDSensitivity", (Int32)_wovAppConfiguration.intelKPDSensitivity, RegistryValueKind.DWord);
                            settingsSubKey.SetValue("intelDataReservedObjPath", _wovAppConfiguration.intelDataReservedObjPath);
                            settingsSubKey.SetValue("intelDataBlobObjPath", _wovAppConfiguration.intelDataBlobObjPath);
                        }

                        // Success is reported only after every write completed; a failure midway
                        // leaves the values written before it in place.
                        ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_SUCCESS;
                    }
                    catch (Exception ex)
                    {
                        IntelEventLogger.Instance.LogMessage("Couldn't set registry values! Inner message: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                        ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;
                    }
                }
            }
            else
            {
                IntelEventLogger.Instance.LogMessage("Couldn't set registry values! Invalid value!", System.Diagnostics.EventLogEntryType.Error);
                ret = CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_INVALID_VALUE;
            }

            return ret;
        }


        // Get the preinstalled wake on voice speech driver mode from the registry
        //
        public static bool GetPreinstalledWoVDriverMode()
        {
            bool preinstalledWoVDriverMode = false;

            lock (m_syncObj)
            {
                // No try block: a missing Config key throws to the caller instead of returning the
                // default.
                using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                {
                    object settingObj = settingsSubKey.GetValue(PreinstalledWoVDriverMode);

                    if (settingObj != null)
                    {
                        // Convert.ToBoolean maps any nonzero DWORD to true.
                        preinstalledWoVDriverMode = Convert.ToBoolean(settingObj);
                    }
                    else
                    {
                        // Falls back to false; the missing value is logged at Error level, yet the
                        // call returns normally.
                        IntelEventLogger.Instance.LogMessage("Preinstalled WoV mode is not set! Assuming the default mode...", System.Diagnostics.EventLogEntryType.Error);
                    }
                }
            }

            return preinstalledWoVDriverMode;
        }

        public static void SetPreinstalledWoVDriverMode(bool _mode)
        {
            lock (m_syncObj)
            {
                using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, true))
                {
                    // Stored as a DWORD so the getter reads it back through Convert.ToBoolean.
                    settingsSubKey.SetValue(PreinstalledWoVDriverMode, _mode, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// Returns the initialStartupCmd path only if the file passes IsScriptSecure, and an empty
        /// string otherwise, including on any exception.
        /// </summary>
        public static string GetTheInitialStartupCmdScriptFilepath()
        {
            string resultPath = "";

            lock (m_syncObj)
            {
                try
                {
                    using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                    {
                        resultPath = (string)settingsSubKey.GetValue(InitialStartupCmdValueName);
                    }

                    // A missing value leaves resultPath null; IsScriptSecure then throws inside
                    // its own try on FileInfo(null) and returns false, so the result is empty. A
                    // path to a file that does not exist passes unchanged.
                    if (IsScriptSecure(resultPath) == false)
                    {
                        resultPath = "";
                    }
                }
                catch
                {
                    resultPath = "";
                }
            }

            return resultPath;
        }

        /// <summary>
        /// -1 means no level: it is returned when the value is absent, the key is missing or the
        /// value cannot be converted to an int.
        /// </summary>
        public static int GetServiceLogLevel()
        {
            int serviceLogLevel = -1;

            lock (m_syncObj)
            {
                try
                {

                    using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                    {
                        var serviceLevel = settingsSubKey.GetValue(ServiceLogValueName);
                        if (serviceLevel != null)
                        {
                            serviceLogLevel = Convert.ToInt32(serviceLevel);
                        } 
                    }

                }
                catch
                {
                    serviceLogLevel = -1;
                }

            }

            return serviceLogLevel;
        }

        /// <summary>
        /// Same contract as GetServiceLogLevel for the detection library's log value, with -1
        /// meaning unset or unreadable.
        /// </summary>
        public static int GetWoVLibLogLevel()
        {
            int wovLibLogLevel = -1;

            lock (m_syncObj)
            {
                try
                {

                    using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
                    {
                        var wovLibLevel = settingsSubKey.GetValue(WoVLibLogValueName);
                        if (wovLibLevel != null)
                        {
                            wovLibLogLevel = Convert.ToInt32(wovLibLevel);
                        } 
                    }

                }
                catch
                {
                    wovLibLogLevel = -1;
                }

            }

            return wovLibLogLevel;
        }

        private static bool IsSensitivityValid(uint _sensitivity)
        {
            return true;
        }

        /// <summary>
        /// An empty string is accepted as no path; otherwise the file must exist, and any exception
        /// from FileInfo, such as for a null or malformed path, yields false.
        /// </summary>
        private static bool IsFilePathValid(string _filepath)
        {
            bool ret = true;

            try
            {
                if (_filepath != "")
                {
                    FileInfo fi = new FileInfo(_filepath);

                    ret = fi.Exists;
                }
            }
            catch(Exception)
            {
                ret = false;
            }


            return ret;
        }

        /// <summary>
        /// An empty string is accepted as no path; otherwise Directory.Exists decides, and an
        /// exception yields false.
        /// </summary>
        private static bool IsDirPathValid(string _dirpath)
        {
            bool ret = true;
            try
            {
                if (_dirpath != "")
                {
                    ret = Directory.Exists(_dirpath);
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        // This will check the scripts for unnecessary rights
        // for unauthorized user.
        // This script is running with system permission and it's important
        // to be sure that no one is able to edit it, because it means
        // that all system is threatened!
        private static bool IsScriptSecure(string _filepath)
        {
            bool ret = true;

            try
            {
                // An empty path, or a path to a file that does not exist, returns true; only an
                // existing file has its ACL inspected.
                if (_filepath != "")
                {
                    FileInfo fi = new FileInfo(_filepath);

                    if (true == fi.Exists)
                    {
                        // The allowed identities are computed lazily; if
                        // SetGroupsThatHaveAccessToRegistry throws, the catch below makes the
                        // script count as insecure.
                        if (null == m_allowedGoups || 0 == m_allowedGoups.Count)
                        {
                            SetGroupsThatHaveAccessToRegistry();
                        }

                        // Includes explicit and inherited rules, with identities resolved to SIDs
                        // so they can be compared with the cached SecurityIdentifier list.
                        AuthorizationRuleCollection accessRules = fi.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));

                        Dictionary<IdentityReference, FileSystemRights[]> identityRights = new Dictionary<IdentityReference, FileSystemRights[]>();

                        foreach (FileSystemAccessRule accessRule in accessRules)
                        {
                            IdentityReference identity = accessRule.IdentityReference;


                            // Identities that can modify the Config key are skipped; only the
                            // remaining ones have their rights accumulated.
                            if (false == m_allowedGoups.Any(x => x == identity))
                            {
                                // Several rules can name the same identity, so its allow rights
                                // are OR-ed into slot 0 and its deny rights into slot 1.
                                if (false == identityRights.ContainsKey(identity))
                                {
                                    identityRights[identity] = new FileSystemRights[2];

                                    identityRights[identity][0] = (FileSystemRights)0;   //Allow Rights
                                    identityRights[identity][1] = (FileSystemRights)0;   //Deny Rights
                                }

                                if (AccessControlType.Allow == accessRule.AccessControlType)
                                {
                                    identityRights[identity][0] |= accessRule.FileSystemRights;
                                }
                                else
                                {
                                    identityRights[identity][1] |= accessRule.FileSystemRights;
                                }
                            }
                        }

                        foreach (KeyValuePair<IdentityReference, FileSystemRights[]> pair in identityRights)
                        {
                            // (allow | deny) ^ deny clears every bit present in deny, leaving the
                            // effective allow rights. Example: allow WriteData|ReadData with deny
                            // WriteData gives ReadData, which shares no bit with
                            // ScriptDeniedRights and passes; allow Delete with no deny fails.
                            if ( (((pair.Value[0] | pair.Value[1])^pair.Value[1]) & ScriptDeniedRights) > 0)
                            {
                                ret = false;

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        // This method will loading the identity references which have
        // accsss rights to edit the registry.
        // With this We can check in easier way if the script havent 
        // been tempored.
        private static void SetGroupsThatHaveAccessToRegistry()
        {
            // The cache is replaced with an empty list before filling, so a throw below leaves it
            // empty and the next script check rebuilds it.
            m_allowedGoups = new List<SecurityIdentifier>();

            Dictionary<IdentityReference, RegistryRights[]> identityRights = new Dictionary<IdentityReference, RegistryRights[]>();

            using (RegistryKey settingsSubKey = Registry.LocalMachine.OpenSubKey(SettingsNodePath, false))
            {
                // Collects explicit and inherited rules on Config and folds them per identity into
                // allow and deny slots, as IsScriptSecure does for file rules.
                AuthorizationRuleCollection accessRules = settingsSubKey.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (RegistryAccessRule accessRule in accessRules)
                {
                    IdentityReference identity = accessRule.IdentityReference;

                    if (false == identityRights.ContainsKey(identity))
                    {
                        identityRights[identity] = new RegistryRights[2];

                        identityRights[identity][0] = (RegistryRights)0;   //Allow Rights
                        identityRights[identity][1] = (RegistryRights)0;   //Deny Rights
                    }

                    if (AccessControlType.Allow == accessRule.AccessControlType)
                    {
                        identityRights[identity][0] |= accessRule.RegistryRights;
                    }
                    else
                    {
                        identityRights[identity][1] |= accessRule.RegistryRights;
                    }
                }
            }

            foreach (KeyValuePair<IdentityReference, RegistryRights[]> pair in identityRights)
            {
                // Keeps identities whose effective allow rights include SetValue or
                // ChangePermissions; for example FullControl with SetValue denied still qualifies
                // through ChangePermissions.
                if ( (((pair.Value[0] | pair.Value[1])^pair.Value[1]) & (ModifyRegRights)) > 0)
                {
                    // The cast holds because the rules were requested with
                    // typeof(SecurityIdentifier).
                    m_allowedGoups.Add((SecurityIdentifier)pair.Key);
                }
            }

            // An empty result throws; IsScriptSecure catches it and rejects the script.
            if (0 == m_allowedGoups.Count)
            {
                throw new ApplicationException("Couldn't check the user permissions.");
            }
        }

        /// <summary>
        /// Single lock taken by every public method; as a static field it is initialized before any
        /// method of the class runs, even though it is declared last.
        /// </summary>
        private static object m_syncObj = new object();
    }
}
