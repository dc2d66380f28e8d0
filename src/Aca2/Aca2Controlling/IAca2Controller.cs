/*
 * Declares the ACA2 controller: initialization, listing scene and event detector GUIDs with
 * readable names, starting and stopping sound detection per client id, and waiting for or
 * cancelling a notification. Every member other than Initialize reports a CALRINO_ACAAPI_STATUS.
 */
namespace MiteRia.Aca2.Aca2Controlling
{
    using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
    using System;
    using System.Collections.Generic;

    public interface IAca2Controller
    {
        bool Initialize();

        CALRINO_ACAAPI_STATUS GetAca2Capabilities(ref List<Guid> _acaSceneList, ref List<Guid> _acaEventList);

        CALRINO_ACAAPI_STATUS GetAca2DetectorToNameMap(ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableNamesOfScenesList,
            ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableNamesOfEventsList);

        /// <summary>
        /// A notification yields a report header plus an array of detector results for the given
        /// client id, and CancelAca2NotificationAsync takes that same id.
        /// </summary>
        CALRINO_ACAAPI_STATUS GetAca2NotificationAsync(ulong _clientId, out AcaDetectorReportsHeader _report, out AcaDetectorResult[] _resultList);

        CALRINO_ACAAPI_STATUS CancelAca2NotificationAsync(ulong _clientId);

        CALRINO_ACAAPI_STATUS StartAca2SoundDetect(ulong _clientId, List<Guid> _acaSceneList, List<Guid> _acaEventList);

        CALRINO_ACAAPI_STATUS StopAca2SoundDetect(ulong _clientId);

        CALRINO_ACAAPI_STATUS DisconnectAca2Client(ulong _clientId);
    }
}
