/*
 * Reads string values and subkey names from a registry key that the subclass opens in
 * GetRegistryKey, and finds device interface paths, all through native registry methods. Every
 * read opens the key anew and closes it before returning. Native strings are copied into managed
 * ones and then freed. A failed open, a missing value or a conversion error gives the caller's
 * default or an empty result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using MiteRia.ControlModuleWrapper;
using MiteRia.Logger;

namespace MiteRia.Controllers.RegistryControllers
{
    /// <summary>
    /// Reads values from a registry key that a subclass opens through the OS (a service state key
    /// or a device interface key) with ControlModule.dll. When the key cannot be opened or the value is missing, the
    /// default is returned.
    /// </summary>
    public abstract class RegistryReaderIsolation : IRegistryReader, IKeyRegistryEnumerator
    {
        /// <summary>
        /// Returns 0 on success and sets the key pointer. The callers here close that key with
        /// RegCloseKey.
        /// </summary>
        protected abstract uint GetRegistryKey(ref IntPtr _keyPtr);

        public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, string _subKey = "")
        {
            // Reads from the given subkey, and the caller is not told whether the default was
            // used.
            return GetRegistryKeyValue(_valueName, _defaultValue, _subKey, out bool isDefault);
        }

        public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, out bool _isDefault)
        {
            // Reads from the key itself, with no subkey.
            return GetRegistryKeyValue(_valueName, _defaultValue, "", out _isDefault);
        }

        public string GetRegistryKeyPathValue(string _valueName, string _defaultValue, string _subKey = "")
        {
            string path = GetRegistryKeyValue(_valueName, _defaultValue, _subKey);
            // If RegistryUtils reports the read path as a reparse point, the default is returned
            // instead.
            return RegistryUtils.IsReparsePoint(path) ? _defaultValue : path;
        }

        public string GetRegistryKeyPathValue(string _valueName, string _defaultValue, out bool _isDefault)
        {
            return GetRegistryKeyValue(_valueName, _defaultValue, out _isDefault);
        }

        /// <summary>
        /// Names of the subkeys of the key (or of its given subkey); native memory of the list is
        /// an array of string pointers, freed here.
        /// </summary>
        public List<string> GetSubKeyList(string _valueName = "")
        {
            var subKeyList = new List<string>();
            IntPtr keyPtr = IntPtr.Zero;
            IntPtr subKeys = IntPtr.Zero;
            uint count = 0;
            // When the key cannot be opened, there is nothing to close and the list is empty.
            if (GetRegistryKey(ref keyPtr) != 0 || keyPtr == IntPtr.Zero)
            {
                return subKeyList;
            }

            if (IntelRegistryMethods.GetSubKeys(keyPtr, ref subKeys, ref count, _valueName) == 0 && subKeys != IntPtr.Zero)
            {
                for (int i = 0; i < count; i++)
                {
                    // Each entry is a pointer to a Unicode string. It is copied and then freed,
                    // and the array is freed after the loop.
                    IntPtr name = Marshal.ReadIntPtr(subKeys, i * IntPtr.Size);
                    subKeyList.Add(Marshal.PtrToStringUni(name));
                    Marshal.FreeCoTaskMem(name);
                }
                Marshal.FreeCoTaskMem(subKeys);
            }

            // The key is closed whether or not the enumeration succeeded.
            IntelRegistryMethods.RegCloseKey(keyPtr);
            return subKeyList;
        }

        /// <summary>
        /// Returns the device interface path of the given class whose path contains the name, or an
        /// empty string when there is none.
        /// </summary>
        protected string GetDeviceInterfaceName(Guid _interfaceClass, string _interfaceName,
            IntelRegistryMethods.DeviceInterfaceListFlags _flags, string _deviceId)
        {
            uint size = 0;
            // The first call gets the list size in characters, and the buffer is sized as two
            // bytes per character for the second call to fill.
            uint result = IntelRegistryMethods.GetDeviceInterfaceListSize(ref size, _interfaceClass, _deviceId, _flags);
            var buffer = new byte[size * sizeof(char)];
            if (result == 0 && size > 0)
            {
                result = IntelRegistryMethods.GetDeviceInterfaceList(_interfaceClass, _deviceId, buffer, size, _flags);
            }

            // A failure of either call gives an empty string.
            if (result != 0)
            {
                AudioServiceLogger.Instance.LogWarningMessage($"Device interface list of {_interfaceClass} not available, result: 0x{result:X}.");
                return string.Empty;
            }

            // The list holds paths ended by null characters plus one more null at the end, so
            // splitting "A\0B\0\0" gives "A", "B", "", "". Paths are matched case-insensitively on
            // containing the name. With a size of 0, the buffer is empty and the result is empty.
            return Encoding.Unicode.GetString(buffer).Split('\0')
                .FirstOrDefault(path => path.IndexOf(_interfaceName, StringComparison.OrdinalIgnoreCase) >= 0) ?? string.Empty;
        }

        private T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, string _subKey, out bool _isDefault)
        {
            _isDefault = true;
            IntPtr keyPtr = IntPtr.Zero;
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                // The value is looked up only once the key is open, and it must also come back
                // non-null.
                if (GetRegistryKey(ref keyPtr) != 0 || keyPtr == IntPtr.Zero ||
                    IntelRegistryMethods.GetRegKeyValue(keyPtr, _valueName, ref valuePtr, _subKey) != 0 || valuePtr == IntPtr.Zero)
                {
                    return _defaultValue;
                }

                _isDefault = false;
                // The value always arrives as a string and is converted to T. For example, "5"
                // read as an int gives 5, while "abc" throws and the catch returns the default.
                return (T)Convert.ChangeType(Marshal.PtrToStringUni(valuePtr), typeof(T));
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Could not read {_valueName} value. Exception: {e}");
                return _defaultValue;
            }
            finally
            {
                // Runs on every path, so the value string and the key are released even after a
                // conversion exception.
                if (valuePtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(valuePtr);
                }
                if (keyPtr != IntPtr.Zero)
                {
                    IntelRegistryMethods.RegCloseKey(keyPtr);
                }
            }
        }
    }
}
