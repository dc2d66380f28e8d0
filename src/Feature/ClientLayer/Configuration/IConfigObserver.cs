namespace MiteRia.Feature.ClientLayer.Configuration
{
    /// <summary>
    /// Configuration to observe.
    /// </summary>
    /// <typeparam name="TID">Generic ID type.</typeparam>
    /// <typeparam name="TConfig">Generic Configuration type.</typeparam>
    public interface IConfigObserver<TID, TConfig>
    {
        /// <summary>
        /// Called when a client adds a configuration. The client is passed as the identifier.
        /// </summary>
        void Added(TID _id, TConfig _config);
        /// <summary>
        /// Called when a client removes a configuration. It receives the configuration being
        /// removed.
        /// </summary>
        void Removed(TID _id, TConfig _config);
    }
}
