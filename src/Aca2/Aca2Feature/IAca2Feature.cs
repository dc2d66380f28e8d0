/*
 * Holds the ACA2 feature's parts as settable properties, which its builder fills in. It is also an
 * IFeature and disposable.
 */
namespace MiteRia.Aca2.Aca2Feature
{
    using System;
    using MiteRia.Aca2.Aca2Config;
    using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
    using MiteRia.Aca2.Aca2Controlling;
    using MiteRia.Aca2.Aca2Registry;
    using MiteRia.Aca2.Aca2Result;
    using MiteRia.Aca2.RPC;
    using MiteRia.Feature;
    using MiteRia.Feature.ClientLayer.ClientManager;
    using MiteRia.Feature.ModuleLayer;

    /// <summary>
    /// The ACA2 feature's parts, set by its builder.
    /// </summary>
    public interface IAca2Feature : IFeature, IDisposable
    {
        /// <summary>
        /// RpcAca2Proxy, as shown, forwards each RPC call to an IAca2Controller, the kind of object
        /// held by Aca2Controller.
        /// </summary>
        IRpcAca2Proxy Aca2RpcProxy { get; set; }
        IAca2ResultInterpreter Aca2ResultInterpreter { get; set; }
        IAcaConfigController Aca2ConfigController { get; set; }
        /// <summary>
        /// Keyed by ulong client ids, matching the client ids of the RPC calls.
        /// </summary>
        ClientManagerTemplate<ulong, AcaConfigStruct, AcaDetectionReport, AcaDetectionReport> Aca2ClientManager { get; set; }
        IModuleController<AcaConfigStruct> Aca2ModuleController { get; set; }
        IAca2Controller Aca2Controller { get; set; }
        IAca2Configurator Aca2Configurator { get; set; }
        IAca2ConfigDllWrapper Aca2CfgWrapper { get; set; }
        IAca2FeatureRegistryController Aca2RegistryController { get; set; }
    }
}
