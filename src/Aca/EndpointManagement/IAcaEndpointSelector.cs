using MiteRia.DataTypes;

namespace MiteRia.Aca.EndpointManagement
{
    public interface IAcaEndpointSelector
    {
        EndpointProxy GetAcaEndpoint();
    }
}
