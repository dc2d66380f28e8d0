/*
 * Picks the first endpoint in the given list flagged as an integrated array, returning null when
 * the list has no such endpoint or is empty.
 */
using System.Collections.Generic;
using System.Linq;
using MiteRia.DataTypes;

namespace MiteRia.NoiseLevelDetector.EndpointManagement
{
    public class IntegratedArraySelectionPolicy : INLDEndpointSelectionPolicy
    {
        public EndpointProxy Select(List<EndpointProxy> _endpointProxyList)
        {
            return _endpointProxyList.FirstOrDefault(ep => ep.IsIntegratedArray);
        }
    }
}
