/*
 * Holds one endpoint given at construction and returns it unchanged on every request. No selection
 * happens here, so a null passed in comes back as null.
 */
using MiteRia.Core.EndpointManagement;

namespace MiteRia.NoiseLevelDetector.EndpointManagement
{
    public class NLDEndpointSelector : INLDEndpointSelector
    {
        private readonly IKsEndpointProxy m_nldEndpoint;

        public NLDEndpointSelector(IKsEndpointProxy _nldEndpoint)
        {
            m_nldEndpoint = _nldEndpoint;
        }

        public IKsEndpointProxy GetNLDEndpoint()
        {
            return m_nldEndpoint;
        }
    }
}
