/*
 * Keeps the active requests and routes detection data to them. Requests are added and removed by
 * application and request ID, and UpdateRequestData files details under a module and sound ID.
 * Each application queries or clears its own data and registers an event handle; SetPid associates
 * a process ID with an application.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    public interface IAcaRequestManager
    {
        List<IAcaRequest> GetRequests();
        /// <summary>
        /// Its signature matches SeppukuDelegate, so it can be passed where that delegate is
        /// expected.
        /// </summary>
        bool SeppukuMethod(IAcaRequest _request);
        AcaStatus AddRequest(IAcaLogicalRequest _request);
        AcaStatus RemoveRequest(Guid _appId, uint _requestId);
        AcaStatus QueryRequestData(Guid _appId, out IAcaDetectionDetails _detectionDetails);
        void ClearRequestData(Guid _appId, IAcaDetectionDetails _detectionDetails);
        AcaStatus UpdateRequestData(Guid _moduleId, Guid _soundId, IAcaDetectionDetails _acaDetectionDataDetails);
        AcaStatus SetEventHandle(Guid _appGuid, EventWaitHandle _eventHandle);
        AcaStatus RemoveEventHandle(Guid _appGuid);
        void SetPid(Guid _appId, uint _pid);
    }
}
