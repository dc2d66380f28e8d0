/*
 * Safe handle for IOCTL controls. The default form uses the name "IOCTL Control" with
 * IoctlMethods.Dispose as its release action; the other form takes a custom name and action.
 */
using System;

namespace MiteRia.ControlModuleWrapper.Ioctl
{
    public class IntelIOCTLSafeHandle : ControlModuleSafeHandle
    {
        public IntelIOCTLSafeHandle() : base("IOCTL Control", IoctlMethods.Dispose)
        {
        }

        public IntelIOCTLSafeHandle(string _name, Action<IntPtr> _action) : base(_name, _action)
        {
        }
    }
}
