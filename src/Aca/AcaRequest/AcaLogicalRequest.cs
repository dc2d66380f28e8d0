/*
 * Base class for requests tied to one application and one sound. Starting and stopping are
 * delegated to an assigned physical request. It also carries the latest detection details and an
 * optional wait handle that SetEvent signals.
 */
using System;
using System.Threading;
using FenmeDor.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Aca.AcaRequest
{
    public abstract class AcaLogicalRequest : AcaRequest, IAcaLogicalRequest
    {
        public virtual IAcaPhysicalRequest PhysicalRequest { get; protected set; }
        protected IAcaDetectionDetails m_detectionDetails;
        protected EventWaitHandle m_eventWaitHandle = null;

        public AcaLogicalRequest(Guid _appId, Guid _moduleId, Guid _soundId, string _requestTypeName)
            : base(_appId, new AcaSoundDesc(_moduleId, _soundId), _requestTypeName)
        {
        }

        public virtual void AssignPhysicalRequest(IAcaPhysicalRequest _physicalRequest)
        {
            PhysicalRequest = _physicalRequest;
        }

        public virtual void SetEvent()
        {
            // Does nothing until SetEventWaitHandle has supplied a handle.
            m_eventWaitHandle?.Set();
        }

        public virtual void SetDetectionDataDetails(IAcaDetectionDetails _detectionDataDetails)
        {
            m_detectionDetails = _detectionDataDetails;
        }

        public virtual IAcaDetectionDetails GetDetectionDataDetails()
        {
            return m_detectionDetails;
        }

        public virtual void SetEventWaitHandle(EventWaitHandle _waitHandle)
        {
            m_eventWaitHandle = _waitHandle;
        }

        public override AcaStatus Start()
        {
            // If no physical request has been assigned, Start and Stop report AcaStatusError
            // instead of throwing.
            return PhysicalRequest?.Start() ?? AcaStatus.AcaStatusError;
        }

        public override AcaStatus Stop()
        {
            return PhysicalRequest?.Stop() ?? AcaStatus.AcaStatusError;
        }
    }
}
