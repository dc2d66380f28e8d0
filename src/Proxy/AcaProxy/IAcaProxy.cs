/*
 * Proxy contract for sound detection calls, mostly keyed by application Guid. All of them return a
 * uint status except stop, context clear and the version query, which return nothing.
 */
using FenmeDor.DataTypes;
using System;

namespace MiteRia.Proxy.AcaProxy
{
    public interface IAcaProxy
    {
        uint ACADetectorGetCaps(ref AcaSoundList _acaIpSoundList);
        uint ACARegisterNotificationHandle(uint _callerPid, Guid _appId, IntPtr _eventHandle);
        uint ACAUnregisterNotificationHandle(Guid _appId);
        /// <summary>
        /// The request id written back through ref has the same type as the id that
        /// ACAStopSoundDetect takes.
        /// </summary>
        uint ACAStartSoundDetect(Guid _appId, Guid _moduleId, Guid _soundId, AcaPolicy _policy, ref uint _requestId);
        void ACAStopSoundDetect(Guid _appId, uint _requestId);
        /// <summary>
        /// The value and its size are passed separately, so the size is not taken from the array
        /// length.
        /// </summary>
        uint ACASetIpParam(Guid _appId, Guid _moduleId, uint _paramId, byte[] _paramValue, uint _paramSize);
        uint ACAGetIpParam(Guid _appId, Guid _moduleId, uint _paramId, ref byte[] _paramValue, ref uint _paramSize);
        uint ACAContextQuery(Guid _appId, out AcaDetection _acaDetection);
        void ACAContextClear(Guid _appId, AcaDetection _acaDetection);

        void GetAcaApiVersion(out uint _major, out uint _minor);
    }
}
