namespace MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager
{
    /// <summary>
    /// Client manager interface for keeping track of different clients registered.
    /// </summary>
    /// <typeparam name="TID">Unique identifier type.</typeparam>
    /// <typeparam name="TReport">Generic report type.</typeparam>
    public interface IClientManager<TID, TConfig, TReport>
    {
        /// <summary>
        /// Tells whether the client identifier is already tracked.
        /// </summary>
        bool IsRegistered(TID _clientId);

        /// <summary>
        /// Returns false when the client cannot be registered.
        /// </summary>
        bool RegisterClient(TID _clientId);

        /// <summary>
        /// Fills the report only when it returns true.
        /// </summary>
        bool GetReport(TID _clientId, ref TReport _report);

        /// <summary>
        /// Cancels a pending GetReport query for the client.
        /// </summary>
        bool CancelReportQuery(TID _clientId);

        /// <summary>
        /// Returns false when the client or the configuration is rejected.
        /// </summary>
        bool RegisterDetectionConfig(TID _clientId, TConfig _config);

        /// <summary>
        /// Removes the given configuration from the client.
        /// </summary>
        bool UnregisterDetectionConfig(TID _clientId, TConfig _config);

        /// <summary>
        /// Returns the configuration the client holds now.
        /// </summary>
        TConfig GetDetectionConfig(TID _clientId);

        /// <summary>
        /// Stops tracking the client.
        /// </summary>
        bool RemoveClient(TID _clientId);
    }
}
