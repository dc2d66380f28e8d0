/*
 * Connects a native RPC server to an IAcaProxy implementation by registering managed callbacks
 * with RpcServer.dll. Init wraps nine private methods in delegates, keeps them in fields and hands
 * each one to its native setter. Dispose hands null to the same setters. Most callbacks pass
 * straight through to the proxy. ACADetectorGetCaps and ACAContextQuery instead read the capacity
 * from the header of the caller's buffer. They write the full result only if it fits, and
 * otherwise return UInt32.MaxValue with just the header carrying the required size.
 * ACAContextQuery also clears the delivered detection through the proxy.
 */
using System;
using System.Runtime.InteropServices;
using FenmeDor.DataTypes;
using FenmeDor.Extensions;
using MiteRia.DataTypes.RpcTypes;
using MiteRia.Logger;

namespace MiteRia.Proxy.AcaProxy
{
    public class RpcAcaProxy : IDisposable
    {
        /// <summary>
        /// Receives every forwarded call. It is set once in the constructor and never replaced.
        /// </summary>
        private IAcaProxy m_acaProxy;

        /// <summary>
        /// The delegate fields keep each callback reachable for the life of this object. Otherwise
        /// the garbage collector could collect a delegate whose function pointer native code still
        /// holds.
        /// </summary>
        private AcaDetectorGetCapsDelegate m_acaDetectorGetCapsDelegate;
        private AcaRegisterNotificationHandleDelegate m_acaRegisterNutificationHandleDelegate;
        private AcaUnregisterNotificationHandleDelegate m_acaUnregisterNotificationHandleDelegate;
        private AcaStartSoundDetectDelegate m_acaStartSoundDetectDelegate;
        private AcaStopSoundDetectDelegate m_acaStopSoundDetectDelegate;
        private AcaSetIpPramDelegate m_acaSetIpParamDelegate;
        private AcaGetIpParamDelegate m_acaGetIpParamDelegate;
        private AcaContextQueryDelegate m_acaContextQueryDelegate;
        private GetAcaApiVersionDelegate m_getAcaApiVersionDelegate;

        /// <summary>
        /// Each setter registers one callback with the native server. Init and Dispose both ignore
        /// the int these setters return.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyAcaDetectorGetCapsDelegate(
            AcaDetectorGetCapsDelegate _acaDetectorGetCapsDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyAcaRegisterNotificationHandleDelegate(
            AcaRegisterNotificationHandleDelegate _acaRegisterNotificationHandleDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyAcaUnregisterNotificationHandleDelegate(
            AcaUnregisterNotificationHandleDelegate _acaUnregisterNotificationHandleDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyAcaStartSoundDetectDelegate(
            AcaStartSoundDetectDelegate _acaStartSoundDetectDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyAcaStopSoundDetectDelegate(
            AcaStopSoundDetectDelegate _acaStopSoundDetectDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyAcaSetIpParamDelegate(
            AcaSetIpPramDelegate _acaSetIpParamDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyAcaGetIpParamDelegate(
            AcaGetIpParamDelegate _acaGetIpPramDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyAcaContextQueryDelegate(
            AcaContextQueryDelegate _acaContextQueryDelegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern int SetAcaProxyGetAcaApiVersionDelegate(
            GetAcaApiVersionDelegate _getApiVersionDelegate);

        /// <summary>
        /// Only stores the proxy. Init must be called before the native server can reach any
        /// callback.
        /// </summary>
        public RpcAcaProxy(IAcaProxy _acaProxy)
        {
            m_acaProxy = _acaProxy;
        }

        /// <summary>
        /// Every delegate is created and stored in a field before it is registered, so nothing
        /// registered is held only by a temporary. ACAContextClear has no setter and is reached
        /// only from ACAContextQuery.
        /// </summary>
        public void Init()
        {
            m_acaDetectorGetCapsDelegate = new AcaDetectorGetCapsDelegate(ACADetectorGetCaps);
            m_acaRegisterNutificationHandleDelegate = new AcaRegisterNotificationHandleDelegate(ACARegisterNotificationHandle);
            m_acaUnregisterNotificationHandleDelegate = new AcaUnregisterNotificationHandleDelegate(ACAUnregisterNotificationHandle);
            m_acaStartSoundDetectDelegate = new AcaStartSoundDetectDelegate(ACAStartSoundDetect);
            m_acaStopSoundDetectDelegate = new AcaStopSoundDetectDelegate(ACAStopSoundDetect);
            m_acaGetIpParamDelegate = new AcaGetIpParamDelegate(ACAGetIpParam);
            m_acaSetIpParamDelegate = new AcaSetIpPramDelegate(ACASetIpParam);
            m_acaContextQueryDelegate = new AcaContextQueryDelegate(ACAContextQuery);
            m_getAcaApiVersionDelegate = new GetAcaApiVersionDelegate(GetAcaApiVersion);

            SetAcaProxyAcaDetectorGetCapsDelegate(m_acaDetectorGetCapsDelegate);
            SetAcaProxyAcaRegisterNotificationHandleDelegate(m_acaRegisterNutificationHandleDelegate);
            SetAcaProxyAcaUnregisterNotificationHandleDelegate(m_acaUnregisterNotificationHandleDelegate);
            SetAcaProxyAcaStartSoundDetectDelegate(m_acaStartSoundDetectDelegate);
            SetAcaProxyAcaStopSoundDetectDelegate(m_acaStopSoundDetectDelegate);
            SetAcaProxyAcaSetIpParamDelegate(m_acaSetIpParamDelegate);
            SetAcaProxyAcaGetIpParamDelegate(m_acaGetIpParamDelegate);
            SetAcaProxyAcaContextQueryDelegate(m_acaContextQueryDelegate);
            SetAcaProxyGetAcaApiVersionDelegate(m_getAcaApiVersionDelegate);
        }

        /// <summary>
        /// Passes null to each of the nine setters, in the same order as Init. The delegate fields
        /// are not cleared.
        /// </summary>
        public void Dispose()
        {
            SetAcaProxyAcaDetectorGetCapsDelegate(null);
            SetAcaProxyAcaRegisterNotificationHandleDelegate(null);
            SetAcaProxyAcaUnregisterNotificationHandleDelegate(null);
            SetAcaProxyAcaStartSoundDetectDelegate(null);
            SetAcaProxyAcaStopSoundDetectDelegate(null);
            SetAcaProxyAcaSetIpParamDelegate(null);
            SetAcaProxyAcaGetIpParamDelegate(null);
            SetAcaProxyAcaContextQueryDelegate(null);
            SetAcaProxyGetAcaApiVersionDelegate(null);
        }

        /// <summary>
        /// The first bytes of _acaIpSoundsList are read as an AcaHeader, whose Size is the capacity
        /// the caller declares. Example: if the caller declares 100 bytes and the proxy needs 120,
        /// the method returns UInt32.MaxValue and copies back only a header holding 120, so the
        /// caller can retry with a larger buffer.
        /// </summary>
        private uint ACADetectorGetCaps(IntPtr _acaIpSoundsList)
        {
            AcaHeader acaHeader = _acaIpSoundsList.ToAcaHeader();
            AudioServiceLogger.Instance.LogVerboseMessage(
                "RpcAcaProxy::ACADetectorGetCaps"
                + string.Format(" Aca sound list size {0}.", acaHeader.Size),
                ServiceLogComponentsMask.AudioService);

            AcaSoundList acaSoundList = default(AcaSoundList);
            // A non-zero result from the proxy is returned unchanged, and the caller's buffer is
            // not written.
            uint result = m_acaProxy.ACADetectorGetCaps(ref acaSoundList);
            if (result == 0)
            {
                if (acaHeader.Size < acaSoundList.Header.Size)
                {
                    AudioServiceLogger.Instance.LogVerboseMessage(
                        "RpcAcaProxy::ACADetectorGetCaps"
                        + string.Format(" buffer too small. Required: {0}.", acaSoundList.Header.Size),
                        ServiceLogComponentsMask.AudioService);

                    // UInt32.MaxValue is the buffer-too-small signal. Only sizeof(AcaHeader) bytes
                    // are written, so the caller's buffer needs room for at least a header.
                    result = UInt32.MaxValue;
                    Marshal.Copy(acaSoundList.Header.ToByteArray(), 0, _acaIpSoundsList, Marshal.SizeOf(typeof(AcaHeader)));
                }
                else
                {
                    // The whole serialized list, header included, is written from the start of the
                    // caller's buffer, overwriting the header that was read above.
                    byte[] acaSoundListArr = acaSoundList.ToByteArray();
                    Marshal.Copy(acaSoundListArr, 0, _acaIpSoundsList, acaSoundListArr.Length);
                }
            }

            return result;
        }

        /// <summary>
        /// Passes the caller's process id and raw handle through unchanged. Any duplication of the
        /// handle is left to the proxy.
        /// </summary>
        private uint ACARegisterNotificationHandle(
            uint _callerPid, Guid _appId, IntPtr _eventHandle)
        {
            return m_acaProxy.ACARegisterNotificationHandle(_callerPid, _appId, _eventHandle); 
        }

        private uint ACAUnregisterNotificationHandle(Guid _appId)
        {
            return m_acaProxy.ACAUnregisterNotificationHandle(_appId);
        }

        /// <summary>
        /// _requestId is passed by ref, so a value the proxy assigns reaches the native caller.
        /// </summary>
        private uint ACAStartSoundDetect(
            Guid _appId, Guid _moduleId, Guid _soundId, AcaPolicy _policy, ref uint _requestId)
        {
            return m_acaProxy.ACAStartSoundDetect(_appId, _moduleId, _soundId, _policy, ref _requestId);
        }

        private void ACAStopSoundDetect(Guid _appId, uint _requestId)
        {
            m_acaProxy.ACAStopSoundDetect(_appId, _requestId);
        }

        private uint ACASetIpParam(
            Guid _appId, Guid _moduleId, uint _paramId, byte[] _paramValue, uint _paramSize)
        {
            return m_acaProxy.ACASetIpParam(_appId, _moduleId, _paramId, _paramValue, _paramSize);
        }

        /// <summary>
        /// A value the proxy hands back is passed on as native memory the RPC server frees.
        /// </summary>
        private uint ACAGetIpParam(
            Guid _appId, Guid _moduleId, uint _paramId, ref IntPtr _paramValue, ref uint _paramSize)
        {
            // The value starts as null, so a proxy that does not assign it leaves _paramValue
            // holding whatever the native caller passed in. _paramSize is passed directly to the
            // proxy, which can update it.
            byte[] paramValue = null;
            var result = m_acaProxy.ACAGetIpParam(_appId, _moduleId, _paramId, ref paramValue, ref _paramSize);
            if (paramValue != null)
            {
                // The managed array is converted to a native pointer before it is returned.
                _paramValue = paramValue.ToIntPtr();
            }
            return result;
        }

        /// <summary>
        /// Uses the same header-size check as ACADetectorGetCaps, with _acaDetection as the
        /// caller's buffer.
        /// </summary>
        private uint ACAContextQuery(Guid _appId, IntPtr _acaDetection)
        {
            AcaHeader acaHeader = _acaDetection.ToAcaHeader();
            AudioServiceLogger.Instance.LogInfoMessage(
                "RpcAcaProxy::ACAContextQuery"
                + string.Format(" Aca detection size {0}.", acaHeader.Size),
                ServiceLogComponentsMask.AudioService);

            // A non-zero proxy result is returned unchanged, and nothing is written or cleared.
            uint result = m_acaProxy.ACAContextQuery(_appId, out AcaDetection acaDetection);
            if (result == 0)
            {
                if (acaHeader.Size < acaDetection.Header.Size)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        "RpcAcaProxy::ACAContextQuery"
                        + string.Format(" buffer too small. Required: {0}.", acaDetection.Header.Size),
                        ServiceLogComponentsMask.AudioService);

                    // On a buffer that is too small, only the required size goes back, and
                    // ACAContextClear is not called.
                    result = UInt32.MaxValue;
                    Marshal.Copy(acaDetection.Header.ToByteArray(), 0, _acaDetection, Marshal.SizeOf(typeof(AcaHeader)));
                }
                else
                {
                    byte[] acaDetectionArr = acaDetection.ToByteArray();
                    Marshal.Copy(acaDetectionArr, 0, _acaDetection, acaDetectionArr.Length);

                    // Clear the data from aca depot
                    m_acaProxy.ACAContextClear(_appId, acaDetection);
                }
            }

            return result;
        }

        /// <summary>
        /// Both out values come straight from the proxy.
        /// </summary>
        private void GetAcaApiVersion(out uint _major, out uint _minor)
        {
            m_acaProxy.GetAcaApiVersion(out _major, out _minor);
        }
    }
}
