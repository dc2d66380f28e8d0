using MiteRia.Logger;
using System;

namespace MiteRia.Controllers.RegistryControllers
{
    /// <summary>
    /// Service for reeding the settings from Service regedit
    /// </summary>
    internal class RegistryReaderLegacy : IRegistryReader
    {
        /// <summary>
        /// Serializes registry reads across callers; each read opens and disposes its own key
        /// handle under this lock.
        /// </summary>
        private object m_syncObj = new object();

        /// <summary>
        /// Registry node path.
        /// </summary>
        const string m_registryNodePath = @"SYSTEM\CurrentControlSet\Services\MiteRia";

        /// <summary>
        /// Registry settings node name.
        /// </summary>
        const string m_settingsNodeName = "Config";

        /// <summary>
        /// Registry settings node path.
        /// </summary>
        const string m_settingsNodePath = @"SYSTEM\CurrentControlSet\Services\MiteRia\Config";

        /// <summary>
        /// Reads setting value from Service regedit
        /// </summary>
        public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue)
        {
            return ReadValue<T>(_valueName, _defaultValue, m_settingsNodePath);
        }

        /// <summary>
        /// Reads setting value from the given key of Service regedit
        /// </summary>
        private T ReadValue<T>(string _valueName, T _defaultValue, string _keyPath)
        {
            // Starts at the default so any failure inside the try, including a missing Config key,
            // returns the caller's default.
            T value = _defaultValue;
            try
            {
                // If the Config key does not exist OpenSubKey returns null, GetValue then throws,
                // and the catch below logs it and the default is returned.
                lock (m_syncObj)
                {
                    // Open the key
                    using (var registrySettingsKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(_keyPath, false))
                    {
                        // return the subkey value or default value if subkey doesnt exist
                        // conversion is required to account for bool to int mismatch between the types stored by .NET and Windows
                        value = (T)Convert.ChangeType(registrySettingsKey.GetValue(_valueName, _defaultValue), typeof(T));
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are logged rather than rethrown, so callers never see an exception from a
                // failed read.
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Could not read {0} value. Exception: {1}",
                    _valueName, exc),
                ServiceLogComponentsMask.AudioService);
            }
            return value;
        }

        /// <summary>
        /// Method that Reads value from service regedit and returns if value is default.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_valueName"></param>
        /// <param name="_defaultValue"></param>
        /// <param name="_isDefault"></param>
        /// <returns></returns>
        public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, out bool _isDefault)
        {
            T value = GetRegistryKeyValue<T>(_valueName, _defaultValue);
            // A stored value equal to the default also reports true, so this cannot tell an
            // explicit setting from a missing one.
            _isDefault = value.Equals(_defaultValue);

            return value;
        }

        /// <summary>
        /// Reads setting value from Service regedit
        /// SubKey parameter is just done to be backward compatible with this new interface for Registry 2.0
        /// </summary>
        public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, string _subKey = "")
        {
            // A subkey is read below the Config node.
            if (!string.Equals(_subKey, ""))
            {
                return ReadValue<T>(_valueName, _defaultValue, m_settingsNodePath + "\\" + _subKey);
            }
            return GetRegistryKeyValue<T>(_valueName, _defaultValue);
        }

        /// <summary>
        /// Reads the windows service directory path from registry. 
        /// This method does not take into account the possible reparse points of the windows service directory obtained from registry.
        /// </summary>
        public string GetRegistryKeyPathValue(string _valueName, string _defaultValue, string _subKey = "")
        {
            // The registry read itself never throws, so a missing value falls through to the link
            // check with the default path; an empty path names no file and is returned as it is.
            string path = GetRegistryKeyValue<string>(_valueName, _defaultValue, _subKey);

            //Check if the windows service directory path is not a reparse point
            if (!string.IsNullOrEmpty(path) && RegistryUtils.IsReparsePoint(path))
            {
                // Any link on the path or in a parent directory makes the whole registry value
                // rejected in favour of the default.
                AudioServiceLogger.Instance.LogWarningMessage("The path from registry contains a symbolic link or junction, which is not allowed: " + path + ".",
                    ServiceLogComponentsMask.AudioService);

                // The default path is returned without being checked for links.
                return _defaultValue;
            }

            return path;
        }

        /// <summary>
        /// Method that Reads value from service regedit for a specified registry key path and returns if value is default. 
        /// This method does not take into account the possible reparse points of the windows service directory obtained from registry.
        /// </summary>
        public string GetRegistryKeyPathValue(string _valueName, string _defaultValue, out bool _isDefault)
        {
            // Unlike the overload above, this one skips the reparse point check entirely.
            string value = GetRegistryKeyValue<string>(_valueName, _defaultValue, "");
            _isDefault = value.Equals(_defaultValue);

            return value;
        }
    }
}
