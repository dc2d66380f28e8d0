using System.Collections.Generic;
using MiteRia.DataTypes;

namespace MiteRia.Aca.EndpointManagement
{
    /// <summary>
    /// Picks one endpoint out of a list of candidates.
    /// </summary>
    public interface IAcaEndpointSelectionPolicy
    {
        EndpointProxy Select(List<EndpointProxy> _endpointProxyList);
    }
}
