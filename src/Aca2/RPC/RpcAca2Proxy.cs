/*
 * Supplies the behaviour behind the ACA2 RPC calls that RpcAca2ProxyBase converts and logs. Every
 * call except the version query is passed to the ACA2 controller, and the controller's status is
 * returned unchanged.
 */
using System;
using System.Collections.Generic;
using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
using MiteRia.Aca2.Aca2Controlling;

namespace MiteRia.Aca2.RPC
{
    /// <summary>
    /// Serves the ACA2 RPC calls through the ACA2 controller.
    /// </summary>
    public class RpcAca2Proxy : RpcAca2ProxyBase
    {
        private readonly IAca2Controller m_aca2Controller;

        public RpcAca2Proxy(IRpcServerAca2Wrapper _rpcServerAca2Wrapper, IAca2Controller _aca2Controller)
            : base(_rpcServerAca2Wrapper)
        {
            m_aca2Controller = _aca2Controller;
        }

        /// <summary>
        /// Fixed at 1.0; the base reports success for this call in every case.
        /// </summary>
        protected override void GetAca2ApiVersionImpl(ref UInt32 _major, ref UInt32 _minor)
        {
            _major = 1;
            _minor = 0;
        }

        protected override CALRINO_ACAAPI_STATUS GetAca2NotificationAsyncImpl(ulong _clientId, ref AcaDetectorReportsHeader _report, ref AcaDetectorResult[] _resultList)
        {
            // The base passes in an empty array, and whatever the controller writes to the out
            // arguments replaces it. The base turns a null result array into an empty list.
            return m_aca2Controller.GetAca2NotificationAsync(_clientId, out _report, out _resultList);
        }

        protected override CALRINO_ACAAPI_STATUS CancelAca2NotificationAsyncImpl(ulong _clientId)
        {
            return m_aca2Controller.CancelAca2NotificationAsync(_clientId);
        }

        protected override CALRINO_ACAAPI_STATUS GetAca2CapabilitiesImpl(ref List<Guid> _acaSceneList, ref List<Guid> _acaEventList)
        {
            return m_aca2Controller.GetAca2Capabilities(ref _acaSceneList, ref _acaEventList);
        }

        /// <summary>
        /// Takes its name from the abstract hook, spelling included; the lists it fills hold
        /// GuidToNameMapping records that the base copies to native memory.
        /// </summary>
        protected override CALRINO_ACAAPI_STATUS GetAca2DetectorToMameMapImpl(ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableSceneList,
            ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableEventList)
        {
            return m_aca2Controller.GetAca2DetectorToNameMap(ref _acaReadableSceneList, ref _acaReadableEventList);
        }

        protected override CALRINO_ACAAPI_STATUS StartAca2SoundDetectImpl(ulong _clientId, List<Guid> _acaSceneList, List<Guid> _acaEventList)
        {
            // The lists arrive already copied out of the native arrays, empty when the native
            // pointer was null.
            return m_aca2Controller.StartAca2SoundDetect(_clientId, _acaSceneList, _acaEventList);
        }

        protected override CALRINO_ACAAPI_STATUS StopAca2SoundDetectImpl(ulong _clientId)
        {
            return m_aca2Controller.StopAca2SoundDetect(_clientId);
        }

        protected override CALRINO_ACAAPI_STATUS DisconnectAca2ClientImpl(ulong _clientId)
        {
            // Only the client id crosses to the controller; what disconnecting releases is up to
            // the controller.
            return m_aca2Controller.DisconnectAca2Client(_clientId);
        }
    }
}
