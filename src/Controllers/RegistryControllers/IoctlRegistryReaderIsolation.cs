/*
 * Supplies the base reader's registry key by calling IntelRegistryMethods.ReadInterfaceRegistryKey
 * with the device name given at construction.
 */
using System;
using MiteRia.ControlModuleWrapper;

namespace MiteRia.Controllers.RegistryControllers
{
    public class IoctlRegistryReaderIsolation : RegistryReaderIsolation
    {
        private string m_deviceName;

        public IoctlRegistryReaderIsolation(string _deviceName)
        {
            m_deviceName = _deviceName;
        }

        protected override UInt32 GetRegistryKey(ref IntPtr _keyPtr)
        {
            return IntelRegistryMethods.ReadInterfaceRegistryKey(m_deviceName, ref _keyPtr);
        }
    }
}
