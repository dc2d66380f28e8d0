using System;
using System.Collections.Generic;
using MiteRia.Aca2.Aca2Config;
using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;

namespace MiteRia.Aca2.RPC
{
    /// <summary>
    /// Proxy for systems without the detection driver. It reports version 0.0, and every request
    /// returns GENERIC_FAILURE without touching its ref arguments.
    /// </summary>
    public class DummyAca2Proxy : RpcAca2ProxyBase
    {
        public DummyAca2Proxy(IRpcServerAca2Wrapper _rpcServerAca2Wrapper) :
            base(_rpcServerAca2Wrapper)
        {
        }

        /// <summary>
        /// A 0.0 version lets callers tell this proxy apart from a real driver.
        /// </summary>
        protected override void GetAca2ApiVersionImpl(ref UInt32 _major, ref UInt32 _minor)
        {
            _major = 0;
            _minor = 0;
        }

        // Get notification of ACA detectors asynchronously
        protected override CALRINO_ACAAPI_STATUS GetAca2NotificationAsyncImpl(ulong _clientId, ref AcaDetectorReportsHeader _report, ref AcaDetectorResult[] _resultList)
        {
            // _report and _resultList keep whatever the caller passed in, so callers must check
            // the status before reading them.
            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        // Cancel the pending asynchronous call of GetNotificationAsync() and return a meaningful notification if the cancel is success
        protected override CALRINO_ACAAPI_STATUS CancelAca2NotificationAsyncImpl(ulong _clientId)
        {
            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        // Get ACA capabilities
        protected override CALRINO_ACAAPI_STATUS GetAca2CapabilitiesImpl(ref List<Guid> _acaSceneList, ref List<Guid> _acaEventList)
        {
            // The capability lists stay as passed in, so nothing is reported as supported.
            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        // Get Mapping the GUID of scene/event detectors to human readable names.
        protected override CALRINO_ACAAPI_STATUS GetAca2DetectorToMameMapImpl(
            ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableSceneList,
            ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableEventList)
        {
            // No name mappings are filled in, so the readable lists are left unchanged.
            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }
        // Tell FenmeDor driver to start detection of specific ACA event detector
        protected override CALRINO_ACAAPI_STATUS StartAca2SoundDetectImpl(ulong _clientId, List<Guid> _acaSceneList, List<Guid> _acaEventList)
        {
            // No detection is started, so a matching stop or cancel also fails.
            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_ACAAPI_STATUS StopAca2SoundDetectImpl(ulong _clientId)
        {
            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_ACAAPI_STATUS DisconnectAca2ClientImpl(ulong _clientId)
        {
            // Disconnect also fails, so callers cannot treat failure here as meaning the client
            // was already gone.
            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }
    }
}
