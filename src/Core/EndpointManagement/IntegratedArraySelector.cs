/*
 * Picks the first endpoint that is both an integrated array and active, or null when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiteRia.Core.EndpointManagement
{
    public class IntegratedArraySelector : IEndpointSelector
    {
        public IKsEndpointProxy GetEndpoint(IEnumerable<IKsEndpointProxy> _availableEndpoints)
        {
            return _availableEndpoints.FirstOrDefault(ep => ep.IsIntegratedArray && ep.IsActive);
        }
    }
}
