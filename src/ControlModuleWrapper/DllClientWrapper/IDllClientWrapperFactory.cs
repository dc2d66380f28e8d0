namespace MiteRia.ControlModuleWrapper.DllClientWrapper
{
    /// <summary>
    /// Creates the client wrapper of one library file.
    /// </summary>
    public interface IDllClientWrapperFactory<T>
    {
        T GetDllClientWrapper(string _dllPath);
    }
}
