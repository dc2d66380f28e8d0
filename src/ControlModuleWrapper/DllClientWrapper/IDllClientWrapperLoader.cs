using System.Collections.Generic;

namespace MiteRia.ControlModuleWrapper.DllClientWrapper
{
    /// <summary>
    /// Finds the libraries installed in a directory and gives each its client wrapper.
    /// </summary>
    public interface IDllClientWrapperLoader<T>
    {
        List<T> LoadDllClientWrappers(string _dllDirectory);
    }
}
