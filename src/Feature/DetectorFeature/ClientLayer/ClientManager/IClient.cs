namespace MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager
{
    /// <summary>
    /// Noise level detector client interface.
    /// </summary>
    /// <typeparam name="ID">Client ID type.</typeparam>
    /// <typeparam name="TReport">Report type.</typeparam>
    public interface IClient<ID, TConfig, TReport>
    {
        /// <summary>
        /// The key under which the client manager keeps this client.
        /// </summary>
        ID GetID();

        /// <summary>
        /// Fills the report only when it returns true.
        /// </summary>
        bool GetReport(ref TReport _report);

        /// <summary>
        /// Stops a GetReport call that is waiting.
        /// </summary>
        void CancelReportQuery();

        /// <summary>
        /// Passes a new report to the client.
        /// </summary>
        void HandleNotification(TReport _report);

        /// <summary>
        /// Adds the configuration to this client.
        /// </summary>
        void RegisterConfig(TConfig _config);

        /// <summary>
        /// Removes the configuration from this client.
        /// </summary>
        void UnregisterConfig(TConfig _config);

        /// <summary>
        /// Returns this client's current configuration.
        /// </summary>
        TConfig GetClientConfig();
    }
}
