/*
 * Returns the first endpoint flagged as an integrated array, in list order, and null when the list
 * is empty or no endpoint is flagged.
 */
using System.Collections.Generic;
using System.Linq;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;

namespace MiteRia.Aca.EndpointManagement
{
    public class IntegratedArraySelectionPolicy : IAcaEndpointSelectionPolicy
    {
        public IKsEndpointProxy Select(List<IKsEndpointProxy> _endpointProxyList)
        {
            return _endpointProxyList.FirstOrDefault((ep) => ep.IsIntegratedArray);
        }
    }
}
