/*
 * Safe handle that gives its base a label and FarfieldClientMethods.Dispose as the release
 * function.
 */
namespace MiteRia.ControlModuleWrapper
{
    public class FarfieldClientSafeHandle : ControlModuleSafeHandle
    {
        public FarfieldClientSafeHandle() : base("Farfield client", FarfieldClientMethods.Dispose)
        {
        }
    }
}
