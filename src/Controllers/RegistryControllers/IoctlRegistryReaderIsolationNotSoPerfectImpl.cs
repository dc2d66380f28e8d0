/*
 * Supplies the base reader's registry key through IntelRegistryMethods.ReadInterfaceRegistryKey.
 * The device path is looked up from the Oed ioctl control on first use and kept for later calls.
 */
using System;
using MiteRia.Controllers.IoctlControl;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;

namespace MiteRia.Controllers.RegistryControllers
{
    public class IoctlRegistryReaderIsolationNotSoPerfectImpl : RegistryReaderIsolation
    {
        private IIoctlManager m_ioctlManager;
        private string m_devicePath;

        public IoctlRegistryReaderIsolationNotSoPerfectImpl(IIoctlManager _ioctlManager)
        {
            m_ioctlManager = _ioctlManager;
            m_devicePath = string.Empty;
        }

        protected override UInt32 GetRegistryKey(ref IntPtr _keyPtr)
        {
            // An empty path counts as not yet resolved, so the lookup runs again on each call
            // until it yields a non-empty path.
            if (string.IsNullOrEmpty(m_devicePath))
            {
                m_devicePath = m_ioctlManager.GetIoctlControl(IoctlControlType.Oed)?.GetDevicePath();
                // A missing control or a null path becomes empty here, so the read below never
                // receives null.
                m_devicePath = string.IsNullOrEmpty(m_devicePath) ? string.Empty : m_devicePath;                
            }

            return IntelRegistryMethods.ReadInterfaceRegistryKey(m_devicePath, ref _keyPtr);
        }
    }
}
