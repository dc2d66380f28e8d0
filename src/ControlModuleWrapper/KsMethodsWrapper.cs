/*
 * Declares P/Invoke bindings on ControlModule.dll for reading service and interface registry keys,
 * listing subkeys, closing keys and fetching device interface lists, together with the flag enums
 * those calls take. Each binding returns a UInt32 status, which a caller can compare with the
 * values in NativeRegistryErrorCodes. Keys and lists come back as IntPtr values through ref
 * parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper
{
    public class IntelRegistryMethods
    {
        [Flags]
        public enum NativeRegistryErrorCodes : uint
        {
            ERROR_SUCCSESS = 0x00000000,
            ERROR_UNSUPPORTED_TYPE = 0x65E
        };

        [Flags]
        public enum SERVICE_REGISTRY_STATE_TYPE : uint
        {
            ServiceRegistryStateParameters = 0x0,
            ServiceRegistryStatePersistent = 0x1,
            MaxServiceRegistryStateType = 0x2
        };

        /// <summary>
        /// SetLastError makes the native last-error value readable through
        /// Marshal.GetLastWin32Error after the call; ReadInterfaceRegistryKey below is declared
        /// without it.
        /// </summary>
        [DllImport("ControlModule.dll", SetLastError = true, EntryPoint = "GetServiceRegistryStateKeyExport")]
        public static extern UInt32 GetServiceRegistryStateKey(IntPtr _serviceStatusHandle, SERVICE_REGISTRY_STATE_TYPE _stateType, ref IntPtr _serviceStateKey);

        [DllImport("ControlModule.dll", SetLastError = true, EntryPoint = "GetRegKeyValueExport")]
        public static extern UInt32 GetRegKeyValue(IntPtr _hKey, [MarshalAs(UnmanagedType.LPWStr)] String _keyName, ref IntPtr _keyValue, [MarshalAs(UnmanagedType.LPWStr)] String _subKey);

        /// <summary>
        /// CharSet.Unicode marshals _deviceName as a UTF-16 string, matching the explicit LPWStr
        /// strings on the other imports.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "ReadInterfaceRegistryKeyExport", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern UInt32 ReadInterfaceRegistryKey(String _deviceName, ref IntPtr _registryKey);

        [DllImport("ControlModule.dll", SetLastError = true, EntryPoint = "RegCloseKeyExport")]
        public static extern UInt32 RegCloseKey(IntPtr _keyValue);

        [DllImport("ControlModule.dll", SetLastError = true, EntryPoint = "GetSubKeysExport")]
        public static extern UInt32 GetSubKeys(IntPtr _hKey, ref IntPtr _subKeys, ref UInt32 _subKeysCount, [MarshalAs(UnmanagedType.LPWStr)] String _subKey);

        [Flags]
        public enum DeviceInterfaceListFlags : uint
        {
            CM_GET_DEVICE_INTERFACE_LIST_PRESENT = 0,
            CM_GET_DEVICE_INTERFACE_LIST_ALL_DEVICES = 1
        }

        /// <summary>
        /// Reports a size through _listSize, while GetDeviceInterfaceList takes a caller-allocated
        /// byte array and its size, so this query comes first.
        /// </summary>
        [DllImport("ControlModule.dll", SetLastError = true, EntryPoint = "GetDeviceInterfaceListSizeExport")]
        public static extern UInt32 GetDeviceInterfaceListSize(ref UInt32 _listSize, Guid _interfaceGuid, [MarshalAs(UnmanagedType.LPWStr)] String _deviceId, DeviceInterfaceListFlags _flags);

        [DllImport("ControlModule.dll", SetLastError = true, EntryPoint = "GetDeviceInterfaceListExport")]
        public static extern UInt32 GetDeviceInterfaceList(Guid _interfaceGuid, [MarshalAs(UnmanagedType.LPWStr)] string _deviceId, byte[] _buffer, UInt32 _bufferSize, DeviceInterfaceListFlags _flags);
    }
}
