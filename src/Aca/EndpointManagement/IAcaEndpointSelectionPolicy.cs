/*
 * Picks one endpoint proxy from a list of candidates, using a rule kept separate from the caller.
 */
using System.Collections.Generic;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;

namespace MiteRia.Aca.EndpointManagement
{
    public interface IAcaEndpointSelectionPolicy
    {
        IKsEndpointProxy Select(List<IKsEndpointProxy> _endpointProxyList);
    }
}
