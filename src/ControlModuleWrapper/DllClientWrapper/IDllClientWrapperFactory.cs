namespace MiteRia.ControlModuleWrapper.DllClientWrapper
{
    /// <summary>
    /// Builds one wrapper of type T for a library path.
    /// </summary>
    public interface IDllClientWrapperFactory<T>
    {
        T GetDllClientWrapper(string _dllPath);
    }
}
