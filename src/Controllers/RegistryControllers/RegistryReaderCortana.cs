/*
 * Implements IRegistryReader for one value name, RecognizedLanguage, read from the speech
 * recognizer settings of the first user hive that has them. Every public overload ends in the
 * out-parameter GetRegistryKeyValue, and the sub-key arguments are ignored.
 */
using System;

using Microsoft.Win32;

namespace MiteRia.Controllers.RegistryControllers
{
    public class RegistryReaderCortana : IRegistryReader
    {
        public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue)
        {
            // The out flag is discarded; that overload always sets it false.
            return GetRegistryKeyValue(_valueName, _defaultValue, out var _temp);
        }

        /// <summary>
        /// _subKey is not used; the call goes to the two-argument overload.
        /// </summary>
        public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, string _subKey = "")
        {
            return GetRegistryKeyValue(_valueName, _defaultValue);
        }

        public string GetRegistryKeyPathValue(string _valueName, string _defaultValue, string _subKey = "")
        {
            return GetRegistryKeyValue(_valueName, _defaultValue);
        }

        public string GetRegistryKeyPathValue(string _valueName, string _defaultValue, out bool _isDefault)
        {
            return GetRegistryKeyValue(_valueName, _defaultValue, out _isDefault);
        }

        public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, out bool _isDefault)
        {
            // This stays false on every path, including the default(T) returns below.
            _isDefault = false;

            try
            {
                // Any other name, or a conversion to T that throws, returns default(T), not
                // _defaultValue.
                if (_valueName == "RecognizedLanguage")
                {
                    return (T)Convert.ChangeType(GetCortanaLanguage(), typeof(T));
                }
                else
                {
                    return default(T);
                }
            }
            catch
            {
                return default(T);
            }
        }

        private string GetCortanaLanguage()
        {
            // This is returned when no hive has the settings key or the scan throws.
            string language = "en-US";

            try
            {
                using (RegistryKey registryKey = Registry.Users) //note that we are opening key without write access
                {
                    // Hives are tried in the order GetSubKeyNames gives them. The first hive that
                    // has the key ends the loop even if it lacks the value, and then en-US is
                    // kept.
                    foreach (string subKeyName in registryKey.GetSubKeyNames())
                    {
                        using (RegistryKey cortanaSettingsKey = registryKey.OpenSubKey(
                            $@"{subKeyName}\Software\Microsoft\Speech_OneCore\Settings\SpeechRecognizer"))
                        {
                            if (cortanaSettingsKey == null)
                            {
                                continue;
                            }
                            else
                            {
                                language = Convert.ToString(cortanaSettingsKey.GetValue("RecognizedLanguage", language));
                                break;
                            }
                        }
                    }
                }
            }
            catch { }

            return language;
        }
    }
}
