/*
 * Typed handle for native IOCTL control instances, released by default through
 * IoctlMethods.Dispose or by a caller-supplied action.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Security.Permissions;

namespace MiteRia.ControlModuleWrapper
{
    public class IntelIOCTLSafeHandle : ControlModuleSafeHandle
    {
        public IntelIOCTLSafeHandle() : base("IOCTL Control", IoctlMethods.Dispose) { }
        public IntelIOCTLSafeHandle(string _name, Action<IntPtr> _action) : base(_name, _action) { }
    }
}
