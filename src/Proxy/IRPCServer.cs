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

        /// <summary>
        /// Hands the feature's proxies to the RPC server, so clients' calls reach them
        /// </summary>
        void SetProxy(MiteRia.Feature.IFeature _feature);
    }
}
