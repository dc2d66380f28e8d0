/*
 * Supplies the endpoint proxy chosen for ACA work, taking no arguments.
 */
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;

namespace MiteRia.Aca.EndpointManagement
{
    public interface IAcaEndpointSelector
    {
        IKsEndpointProxy GetAcaEndpoint();
    }
}
