namespace MiteRia.NoiseLevelDetector.NLDControl
{
    using System;

    /// <summary>
    /// NLD Controller interface.
    /// </summary>
    public interface INLDController
    {
        /// <summary>
        /// Gets the NLD notification.
        /// </summary>
        /// <param name="_clientKey">The client key.</param>
        /// <param name="_report">Out, the report.</param>
        CALRINO_NLDAPI_STATUS GetNLDNotification(
            ulong _clientKey,
            ref NLDClientReport _report);

        /// <summary>
        /// Cancels the get NLD notification.
        /// </summary>
        /// <param name="_clientKey">The client key.</param>
        CALRINO_NLDAPI_STATUS CancelGetNLDNotification(
            ulong _clientKey);

        /// <summary>
        /// Registers the NLD thresholds.
        /// </summary>
        /// <param name="_clientKey">The client key.</param>
        /// <param name="_nldThresholds">The NLD thresholds.</param>
        /// <param name="_results">The results.</param>
        CALRINO_NLDAPI_STATUS RegisterNLDThresholds(
            ulong _clientKey,
            IntPtr _nldThresholds,
            IntPtr _results);

        /// <summary>
        /// Unregisters the NLD thresholds.
        /// </summary>
        /// <param name="_clientKey">The client key.</param>
        /// <param name="_nldThresholds">The NLD thresholds.</param>
        /// <param name="_results">The results.</param>
        CALRINO_NLDAPI_STATUS UnregisterNLDThresholds(
            ulong _clientKey,
            IntPtr _nldThresholds,
            IntPtr _results);

        /// <summary>
        /// Gets the registered NLD thresholds.
        /// </summary>
        /// <param name="_nldThresholds">Out, the NLD thresholds.</param>
        CALRINO_NLDAPI_STATUS GetRegisteredNLDThresholds(
            IntPtr _nldThresholds);

        /// <summary>
        /// Disconnects the NLD client.
        /// </summary>
        /// <param name="_clientKey">The client key.</param>
        CALRINO_NLDAPI_STATUS DisconnectNLDClient(
            ulong _clientKey);

        /// <summary>
        /// Client calls are keyed by the ulong client key. GetNLDNotification blocks until a report
        /// arrives or CancelGetNLDNotification releases it, and a cancelled wait may return
        /// OPERATION_CANCELLED. The threshold and result arguments are native pointers to the
        /// threshold list and the results list, whose fixed arrays hold at most ten entries each.
        /// The result for each threshold is written into the results list.
        /// GetRegisteredNLDThresholds writes the merged thresholds to the memory the pointer gives.
        /// DisconnectNLDClient ends the client with that key. RegisterForPeriodicReports turns on
        /// periodic reports for the client.
        /// </summary>
        CALRINO_NLDAPI_STATUS RegisterForPeriodicReports(ulong _clientKey);

        /// <summary>
        /// Turns periodic reports off again for the client.
        /// </summary>
        CALRINO_NLDAPI_STATUS UnregisterPeriodicReports(ulong _clientKey);
    }
}
