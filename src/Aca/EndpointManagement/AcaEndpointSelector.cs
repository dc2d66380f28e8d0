/*
 * Picks the endpoint used for detection by combining a selection policy with the endpoint device
 * manager. GetAcaEndpoint passes this object to the manager as its selector. GetEndpoint, the
 * selector method, leaves the actual choice to the policy.
 */
using System.Collections.Generic;
using System.Linq;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;

namespace MiteRia.Aca.EndpointManagement
{
    public class AcaEndpointSelector : IAcaEndpointSelector, IEndpointSelector
    {
        private IAcaEndpointSelectionPolicy m_endpointSelectionPolicy;
        private IEndpointDeviceManager m_endpointDeviceManager;

        public AcaEndpointSelector(IAcaEndpointSelectionPolicy _endpointSelectionPolicy, IEndpointDeviceManager _endpointDeviceManager)
        {
            m_endpointSelectionPolicy = _endpointSelectionPolicy;
            m_endpointDeviceManager = _endpointDeviceManager;
        }
        
        public IKsEndpointProxy GetAcaEndpoint()
        {
            m_endpointDeviceManager.GetEndpoint(this, out var endpoint);

            return endpoint;
        }

        public IKsEndpointProxy GetEndpoint(IEnumerable<IKsEndpointProxy> _availableEndpoints)
        {
            // The sequence is turned into a list because the policy's Select takes a List.
            return m_endpointSelectionPolicy.Select(_availableEndpoints.ToList());
        }
    }
}
