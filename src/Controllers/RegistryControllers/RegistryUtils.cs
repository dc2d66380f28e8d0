using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MiteRia.Controllers.RegistryControllers
{
    public class RegistryUtils {
        /// <summary>
        /// Fills _keyValue from unmanaged memory according to T and returns 0 on success or 1630
        /// when T is not a handled type.
        /// </summary>
        public static uint ParseRegistryKeyValue<T>(ref T _keyValue, IntPtr _keyPtr)
        {
            // A null string or reference value is replaced first so _keyValue holds a usable value
            // even when T is unsupported and 1630 is returned.
            if (_keyValue == null)
            {
                if (typeof(T) == typeof(string))
                {
                    _keyValue = (T)Convert.ChangeType(string.Empty, typeof(T));
                }
                else
                {
                    _keyValue = Activator.CreateInstance<T>();
                }
            }

            const uint RC_LOCAL_MACHINE_NOT_SUPPORTED = 1630;
            if (typeof(T) == typeof(string))
            {
                // Reads a null-terminated string from _keyPtr using the platform default character
                // set.
                _keyValue = (T)Convert.ChangeType(Marshal.PtrToStringAuto(_keyPtr), typeof(T));  // T was expected to be a string here, avoid any compat issues when casting
            }
            else if (typeof(T) == typeof(byte))
            {
                _keyValue = (T)Convert.ChangeType(Marshal.ReadByte(_keyPtr), typeof(T));
            }
            else if (typeof(T) == typeof(uint) || typeof(T) == typeof(int) || typeof(T) == typeof(bool))
            {
                // Reads only 4 bytes for these types; a bool becomes true for any nonzero value.
                _keyValue = (T)Convert.ChangeType(Marshal.ReadInt32(_keyPtr), typeof(T)); //change Int64 type pointer to Int32 for integral types
            }
            // Add long and ulong because it also needs Read64Int and not Read32Int
            else if (typeof(T) == typeof(ulong) || typeof(T) == typeof(long))
            {
                // 64-bit types need an 8-byte read, otherwise the high half would be lost.
                _keyValue = (T)Convert.ChangeType(Marshal.ReadInt64(_keyPtr), typeof(T));
            }
            else
            {
                // Unhandled types leave _keyValue as set above and report this code instead of
                // throwing.
                return RC_LOCAL_MACHINE_NOT_SUPPORTED;
            }
            return 0;
        }

        /// <summary>
        /// Checks the path if it is a reparse point (junction and symbolic link)
        /// </summary>
        public static bool IsReparsePoint(string _path)
        {
            // FileInfo accepts directories too, so a directory path is checked the same way as a
            // file path.
            FileInfo fileInfo = new FileInfo(_path);

            if (fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                return true;
            }

            var parentDire = fileInfo.Directory;

            // Walks every ancestor up to the root, so a link anywhere above the path is also
            // caught.
            while (parentDire != null)
            {
                if (parentDire.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    return true;
                }
                parentDire = parentDire.Parent;
            }

            return false;
        }
    }
}
