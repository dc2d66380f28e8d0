using System.Collections.Generic;
using System.Linq;
using MiteRia.DataTypes;

namespace MiteRia.Aca.EndpointManagement
{
    public class IntegratedArraySelectionPolicy : IAcaEndpointSelectionPolicy
    {
        public EndpointProxy Select(List<EndpointProxy> _endpointProxyList)
        {
            // Returns the first integrated array in list order, or null when there is none.
            return _endpointProxyList.FirstOrDefault((ep) => ep.IsIntegratedArray);
        }
    }
}
