/*
 * Typed handle for a native listener instance, released through WovListenerMethods.Dispose.
 */
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace MiteRia.ControlModuleWrapper
{
    public class IntelListenerSafeHandle : ControlModuleSafeHandle
    {
        public IntelListenerSafeHandle() : base("WoV Listener", WovListenerMethods.Dispose) { }
    }
}
