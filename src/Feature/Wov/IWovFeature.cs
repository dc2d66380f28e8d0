/*
 * Feature contract, extending IFeature, that exposes the MultiPaSetup proxy and the client proxy.
 * The local alias makes IIntelClientProxy resolve to the ClientProxy namespace type.
 */
using MiteRia.Proxy.ClientProxy;
using MiteRia.Proxy.MultiPaSetupProxy;

namespace MiteRia.Feature.Wov
{ 
    using IIntelClientProxy = MiteRia.Proxy.ClientProxy.IIntelClientProxy;
    public interface IWovFeature : IFeature
    {
        IIntelMultiPaSetupProxy MultiPaSetupProxy { get; }
        IIntelClientProxy IntelClientProxy { get; }
    }
}
