/*
 * Hosts the Aca2 feature on top of the shared feature template. The constructor only stores a
 * builder. Endpoint initialization asks that builder to fill in every component property, then
 * initializes the controller, then starts the RPC proxy. Uninitialization tears the components
 * down again, disposing those that implement IDisposable and clearing the references. The public
 * properties are the state the builder writes and the later components read.
 */
using System;
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Core.DataTypes;
using MiteRia.Core.EndpointManagement;
using MiteRia.Aca2.AcaClient;
using MiteRia.Aca2.Aca2Controlling;
using MiteRia.Aca2.Aca2Registry;
using MiteRia.Aca2.Aca2Result;
using MiteRia.Aca2.Aca2Config;
using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
using MiteRia.Aca2.RPC;
using MiteRia.Logger;
using MiteRia.Feature;
using MiteRia.Feature.ClientLayer.ClientManager;
using MiteRia.Feature.ModuleLayer;
using MiteRia.EndpointTracking;


namespace MiteRia.Aca2.Aca2Feature
{
    /// <summary>
    /// Represents the Aca2 feature, which handles audio configuration for Aca2.
    /// </summary>
    public class Aca2Feature : FeatureTemplate, IAca2Feature
    {
        /// <summary>
        /// Builder that assigns all component properties; InitializeFeature calls its Build each
        /// time it runs.
        /// </summary>
        private IAca2FeatureBuilder m_featureBuilder;

        public IRpcAca2Proxy Aca2RpcProxy { get; set; }

        public IAca2ResultInterpreter Aca2ResultInterpreter { get; set; }

        public IAcaConfigController Aca2ConfigController { get; set; }

        public ClientManagerTemplate<ulong, AcaConfigStruct, AcaDetectionReport, AcaDetectionReport> Aca2ClientManager { get; set; }

        public IModuleController<AcaConfigStruct> Aca2ModuleController { get; set; }

        public IAca2Controller Aca2Controller { get; set; }

        public IAca2Configurator Aca2Configurator { get; set; }

        public IAca2ConfigDllWrapper Aca2CfgWrapper { get; set; }

        public IAca2FeatureRegistryController Aca2RegistryController { get; set; }

        public Aca2Feature(IAca2FeatureBuilder _featureBuilder, IEndpointDeviceManager _endpointManager, IMicrophoneAccessVerifier _micVerifier) : base(_endpointManager, _micVerifier, ServiceLogComponentsMask.Aca)
        {
            m_featureBuilder = _featureBuilder;
        }

        /// <summary>
        /// Order matters here. Aca2Controller is only non-null after Build succeeds, and the proxy
        /// built last wraps that controller, so Init runs only once the controller is ready.
        /// </summary>
        protected override void InitializeFeature(IKsEndpointProxy _endpoint)
        {
            if (!m_featureBuilder.Build(this))
            {
                throw new Exception($"{Name} build failed.");
            }

            if (!Aca2Controller.Initialize())
            {
                throw new Exception("Initialize Aca2Controller failed.");
            }

            Aca2RpcProxy.Init();
        }

        protected override void UninitializeFeature()
        {
            // The proxy goes first because it was built around Aca2Controller. The
            // null-conditional calls let teardown run even after a partial build.
            Aca2RpcProxy?.Dispose();
            Aca2RpcProxy = null;

            // Dispose IDisposable members
            (Aca2Controller as IDisposable)?.Dispose();
            Aca2Controller = null;

            (Aca2ModuleController as IDisposable)?.Dispose();
            Aca2ModuleController = null;

            (Aca2ClientManager as IDisposable)?.Dispose();
            Aca2ClientManager = null;

            (Aca2Configurator as IDisposable)?.Dispose();
            Aca2Configurator = null;

            (Aca2CfgWrapper as IDisposable)?.Dispose();
            Aca2CfgWrapper = null;

            (Aca2RegistryController as IDisposable)?.Dispose();
            Aca2RegistryController = null;
        }

        public override Action<object> GetFunctionDelegate(CoreEventType _eventType)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Requested delegate for event type: {_eventType}.", ServiceLogComponentsMask.AudioService);
            // Every event type gets the same delegate, which ignores its argument; only the
            // request itself is logged.
            return (_o) => { return; };
        }

        protected override IEndpointSelector GetEndpointSelector()
        {
            return new IntegratedArraySelector();
        }

        protected override void InitDummyProxy()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Initializing Aca2 dummy rpc proxy.", ServiceLogComponentsMask.Aca);
            // Installs a dummy proxy over a fresh RpcServerAca2Wrapper and initializes it at once
            // so it can answer calls.
            Aca2RpcProxy = new DummyAca2Proxy(new RpcServerAca2Wrapper());
            Aca2RpcProxy.Init();
        }
    }
}
