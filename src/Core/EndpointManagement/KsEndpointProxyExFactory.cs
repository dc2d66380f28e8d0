/*
 * Creates a KsEndpointProxyEx for each given endpoint proxy, and every instance gets the single
 * property wrapper passed to this factory's constructor.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;

namespace MiteRia.Core.EndpointManagement
{
    public class KsEndpointProxyExFactory : IKsEndpointProxyExFactory
    {
        public KsEndpointProxyExFactory(IKsPropertyWrapper _ksPropertyWrapper)
        {
            m_ksPropertyWrapper = _ksPropertyWrapper;
        }
        public IKsEndpointProxyEx Create(EndpointProxy _proxy)
        {
            return new KsEndpointProxyEx(m_ksPropertyWrapper, _proxy);
        }
        private readonly IKsPropertyWrapper m_ksPropertyWrapper;
    }
}
