using System.Collections.Generic;

namespace MiteRia.ControlModuleWrapper.DllClientWrapper
{
    public interface IDllClientWrapperLoader<T>
    {
        /// <summary>
        /// One path can yield several wrappers.
        /// </summary>
        List<T> LoadDllClientWrappers(string _dllPath);
    }
}
