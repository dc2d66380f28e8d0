using System;
using System.Runtime.InteropServices;
using MiteRia.Logger;

namespace MiteRia.ControlModuleWrapper
{
    /// <summary>
    /// A handle created by a native module; released by the module's own dispose function.
    /// </summary>
    public abstract class ControlModuleSafeHandle : SafeHandle
    {
        private readonly string m_name;
        private readonly Action<IntPtr> m_release;

        protected ControlModuleSafeHandle(string _name, Action<IntPtr> _release) : base(IntPtr.Zero, true)
        {
            m_name = _name;
            m_release = _release;
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            AudioServiceLogger.Instance.LogVerboseMessage($"Releasing {m_name} handle.");
            m_release(handle);
            return true;
        }
    }
}
