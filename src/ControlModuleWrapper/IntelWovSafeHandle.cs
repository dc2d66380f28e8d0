/*
 * Safe handle for native WoV instances; its parameterless constructor lets P/Invoke create it.
 */
namespace MiteRia.ControlModuleWrapper
{
    public class IntelWovSafeHandle : ControlModuleSafeHandle
    {
        public IntelWovSafeHandle() : base("WoV Control", WovControlMethods.Dispose) { }
    }
}
