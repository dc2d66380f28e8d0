/*
 * Safe handle for the native WoV control instance, tied to WovControlMethods.Dispose.
 */
namespace MiteRia.ControlModuleWrapper.WovControl
{
    public class IntelWovSafeHandle : ControlModuleSafeHandle
    {
        public IntelWovSafeHandle() : base("WoV Control", WovControlMethods.Dispose) { }
    }
}
