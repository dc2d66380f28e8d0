/*
 * Provides an NLD proxy that registers the full set of native callbacks through the base class but
 * answers every one with the generic-failure status. Only two methods write outputs: GetApiVersion
 * sets the version to 0.0, and GetNLDNotificationAsync replaces the report with a newly
 * constructed one.
 */
using MiteRia.NoiseLevelDetector.RPC;
using System;

namespace MiteRia.NoiseLevelDetector.Proxy
{
    /// <summary>
    /// Needs only the server wrapper, which it hands to the base constructor; it keeps no state of
    /// its own.
    /// </summary>
    public class NLDProxyDummyImplementation : RpcNLDProxyBase
    {
        // Empty Constructor, nothing to do
        public NLDProxyDummyImplementation(IRpcServerNLDWrapper _rpcServerNLDWrapper) : base(_rpcServerNLDWrapper) { }

        /// <summary>
        /// Zeroing both values gives the caller and the base exit log a defined version, e.g.
        /// "Major: 0, Minor: 0", instead of whatever the caller passed in.
        /// </summary>
        protected override CALRINO_NLDAPI_STATUS GetApiVersionImpl(ref uint _major, ref uint _minor)
        {
            _major = 0;
            _minor = 0;

            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_NLDAPI_STATUS GetNLDNotificationAsyncImpl(ulong _clientKey, ref NLDClientReport _report)
        {
            _report = new NLDClientReport();

            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_NLDAPI_STATUS CancelGetNLDNotificationAsyncImpl(ulong _clientKey)
        {
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        /// <summary>
        /// Neither pointer is read or written, so the memory behind _results stays as the native
        /// caller left it.
        /// </summary>
        protected override CALRINO_NLDAPI_STATUS RegisterNLDThresholdsImpl(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results)
        {
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_NLDAPI_STATUS UnregisterNLDThresholdsImpl(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results)
        {
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_NLDAPI_STATUS GetRegisteredNLDThresholdsImpl(IntPtr _nldThresholds)
        {
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_NLDAPI_STATUS DisconnectNLDClientImpl(ulong _clientKey)
        {
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_NLDAPI_STATUS RegisterForPeriodicReportsImpl(ulong _clientKey)
        {
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_NLDAPI_STATUS UnregisterPeriodicReportsImpl(ulong _clientKey)
        {
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }
    }
}
