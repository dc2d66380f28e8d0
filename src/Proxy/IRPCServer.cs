namespace MiteRia.Proxy
{
    /// <summary>
    /// Init and Deinit bracket the server's lifetime; IsInitialized tells callers whether Init has
    /// run.
    /// </summary>
    public interface IRpcServer
    {
        /// <returns>true if the RPC server has been initialized (i.e. if the Init() method has been called)</returns>
        bool IsInitialized
        {
            get;
        }

        /// <summary>
        /// Initializes the RPC server
        /// </summary>
        void Init();

        /// <summary>
        /// De-initializes the RPC server
        /// </summary>
        void Deinit();
    }
}
