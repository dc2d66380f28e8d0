/*
 * Declares a disposable contract for noise level detector RPC calls: an Init method, then calls
 * that mostly take a ulong client key and each return a CALRINO_NLDAPI_STATUS.
 */
using System;

namespace MiteRia.NoiseLevelDetector.RPC
{
    public interface IRpcNLDProxy : IDisposable
    {
        void Init();

        CALRINO_NLDAPI_STATUS GetApiVersion(ref uint _major, ref uint _minor);

        CALRINO_NLDAPI_STATUS GetNLDNotificationAsync(ulong _clientKey, ref NLDClientReport _report);

        CALRINO_NLDAPI_STATUS CancelGetNLDNotificationAsync(ulong _clientKey);

        /// <summary>
        /// Thresholds and results pass as raw IntPtr buffers rather than managed arrays.
        /// </summary>
        CALRINO_NLDAPI_STATUS RegisterNLDThresholds(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results);

        CALRINO_NLDAPI_STATUS UnregisterNLDThresholds(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results);

        /// <summary>
        /// Unlike the other threshold calls, this takes no client key.
        /// </summary>
        CALRINO_NLDAPI_STATUS GetRegisteredNLDThresholds(IntPtr _nldThresholds);

        CALRINO_NLDAPI_STATUS DisconnectNLDClient(ulong _clientKey);

        CALRINO_NLDAPI_STATUS RegisterForPeriodicReports(ulong _clientKey);

        CALRINO_NLDAPI_STATUS UnregisterPeriodicReports(ulong _clientKey);
    }
}
