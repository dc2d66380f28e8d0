/*
 * Request-tier configurator that reserves a mode for the request's module through the mode manager
 * and records it on the request, then frees it and clears the record on teardown.
 */
using System;
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.DataTypes;
using MiteRia.Core.DriverRelatedStuff;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Aca.AcaStreamManagement.StreamConfigurators
{
    public class AcaModeConfigurator : AcaStreamConfigurator
    {
        private IModeManager m_modeManager;
        public AcaModeConfigurator(IModeManager _modeManager) :
            base(AcaStreamConfiguratorType.Request, AcaStreamConfiguratorSequence.PreStreamCreation, "AcaModeConfigurator")
        {
            m_modeManager = _modeManager;
        }

        protected override AcaStatus ConfigureMethod(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy)
        {
            AcaStatus protocolStatus = AcaStatus.InsufficientResources;
            Guid modeAllocated;
            // The allocated Guid goes into ModeId, which BasicAcaFwBlobConfigurator reads to arm
            // and disarm, so this configurator must precede it in the list. A refused allocation
            // leaves ModeId untouched and returns InsufficientResources.
            if (m_modeManager.AssignMode(_request.Description.ModuleId, out modeAllocated))
            {
                _request.ModeId = modeAllocated;
                protocolStatus = AcaStatus.AcaStatusSuccess;
                AudioServiceLogger.Instance.LogInfoMessage($"Allocated mode: {modeAllocated} for request: {_request.ToString()}", ServiceLogComponentsMask.Aca);
            }
            return protocolStatus;
        }

        protected override AcaStatus DeConfigureMethod(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy)
        {
            // Captured before ModeId is reset to Guid.Empty so that the log still names the freed
            // mode; teardown always reports success.
            var freedMode = _request.ModeId;
            m_modeManager.FreeMode(_request.Description.ModuleId, _request.ModeId);
            _request.ModeId = Guid.Empty;
            AudioServiceLogger.Instance.LogInfoMessage($"Freed mode: {freedMode} for request: {_request.ToString()}", ServiceLogComponentsMask.Aca);

            return AcaStatus.AcaStatusSuccess;
        }

        protected override bool IsRequired(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy)
        {
            return true;
        }
    }
}
