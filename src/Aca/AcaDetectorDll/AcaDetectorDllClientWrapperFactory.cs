/*
 * Builds a new detector client wrapper for each DLL path the generic loader passes in.
 */
using MiteRia.ControlModuleWrapper.DllClientWrapper;

namespace MiteRia.Aca.AcaDetectorDll
{
    public class AcaDetectorDllClientWrapperFactory : IDllClientWrapperFactory<IAcaDetectorDllClientWrapper>
    {
        public IAcaDetectorDllClientWrapper GetDllClientWrapper(string _dllPath)
        {
            return new AcaDetectorDllClientWrapper(_dllPath);
        }
    }
}
