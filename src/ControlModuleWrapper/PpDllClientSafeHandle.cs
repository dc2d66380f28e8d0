/*
 * Safe handle that gives its base a label and PpDllMethods.Dispose as the release function.
 */
namespace MiteRia.ControlModuleWrapper
{
    public class PpDllClientSafeHandle : ControlModuleSafeHandle
    {
        public PpDllClientSafeHandle() : base ("Pp Dll Client", PpDllMethods.Dispose)
        {
        }
    }
}
