/*
 * A safe handle for native detector clients that gives its base a label and the native Dispose
 * entry point.
 */
using MiteRia.ControlModuleWrapper;

namespace MiteRia.Aca.AcaDetectorDll
{
    public class AcaDetectorDllSafeHandle : ControlModuleSafeHandle
    {
        public AcaDetectorDllSafeHandle() : base("AcaDetector dll", AcaDetectorDllMethods.Dispose)
        {
        }
    }
}
