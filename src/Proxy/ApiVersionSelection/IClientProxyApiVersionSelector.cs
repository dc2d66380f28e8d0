/*
 * Notifiable selector that returns an IIntelClientProxy. The alias makes that name resolve to the
 * ClientProxy namespace.
 */
using MiteRia.Proxy.ClientProxy;

namespace MiteRia.Proxy.ApiVersionSelection
{
    using IIntelClientProxy = MiteRia.Proxy.ClientProxy.IIntelClientProxy;
    public interface IClientProxyApiVersionSelector: INotify
    {
        IIntelClientProxy GetClientProxy();
    }
}
