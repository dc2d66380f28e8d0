/*
 * Opens the registry key of one device interface, found by interface GUID and name. The interface
 * path is looked up on the first key request and kept for later requests, and each request opens
 * the key through that path. The DVD subclass fixes the GUID and name for one interface.
 */
using MiteRia.ControlModuleWrapper;
using System;

namespace MiteRia.Controllers.RegistryControllers
{
    public class DeviceInterfaceRegistryReader : RegistryReaderIsolation
    {
        private readonly Guid m_deviceInterfaceGuid;
        private readonly string m_deviceInterfaceName;
        private string m_devicePath = null;

        public DeviceInterfaceRegistryReader(Guid _deviceInterfaceGuid, string _deviceInterfaceName)
        {
            m_deviceInterfaceGuid = _deviceInterfaceGuid;
            m_deviceInterfaceName = _deviceInterfaceName;
        }

        protected override uint GetRegistryKey(ref IntPtr _keyPtr)
        {
            // A null or empty path, including an empty lookup result, leads to a new lookup on the
            // next request, so only a non-empty path is reused.
            if (string.IsNullOrEmpty(m_devicePath))
            {
                m_devicePath = GetDeviceInterfaceName(m_deviceInterfaceGuid,
                                                        m_deviceInterfaceName,
                                                        IntelRegistryMethods.DeviceInterfaceListFlags.CM_GET_DEVICE_INTERFACE_LIST_PRESENT,
                                                        "");
            }

            return IntelRegistryMethods.ReadInterfaceRegistryKey(m_devicePath, ref _keyPtr);
        }
    }

    public class DvdInterfaceRegistryReader : DeviceInterfaceRegistryReader
    {
        public DvdInterfaceRegistryReader() : base(new Guid("9c82a998-e101-4273-abf9-d353283a7001"),
                                                    "detectionverificationinterface")
        {
        }
    }
}
