/*
 * Loads a preprocessing library from a path and returns the wrapper for a given path.
 */
using MiteRia.ControlModuleWrapper;

namespace MiteRia.Controllers.PreProcessingControl
{
    public interface IPpDllLoaderV2
    {
        IPpDllClientWrapper GetPpDllWrapper(string _dllPath);
        void LoadDll(string _dllPath);
    }
}
