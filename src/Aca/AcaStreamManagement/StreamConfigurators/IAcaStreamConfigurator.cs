/*
 * One configuration step applied to an endpoint for a physical request, which DeConfigure undoes.
 * ConfiguratorType says whether the step acts per request or globally, and IAcaFeature holds a
 * list of these steps.
 */
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.DataTypes;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;

namespace MiteRia.Aca.AcaStreamManagement.StreamConfigurators
{
    public interface IAcaStreamConfigurator
    {
        AcaStreamConfiguratorType ConfiguratorType { get; }
        AcaStatus Configure(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy);
        AcaStatus DeConfigure(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy);
    }
}
