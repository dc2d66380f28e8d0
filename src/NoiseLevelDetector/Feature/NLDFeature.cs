/*
 * Hosts the noise-level feature on top of a shared feature template. On initialization it hands
 * itself and the chosen endpoint to a builder, which fills in all of its component properties. On
 * uninitialization it disposes and clears the proxy, module controller and client manager. Event
 * delegate requests are logged and answered with a no-op. A separate path installs a dummy proxy
 * that has no controller behind it.
 */
using System;
using MiteRia.Core;
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Core.DataTypes;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.EndpointTracking;
using MiteRia.Feature;
using MiteRia.Feature.ModuleLayer;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.Capability;
using MiteRia.NoiseLevelDetector.ClientManager;
using MiteRia.NoiseLevelDetector.Configuration;
using MiteRia.NoiseLevelDetector.Controller;
using MiteRia.NoiseLevelDetector.DataTypes;
using MiteRia.NoiseLevelDetector.EndpointManagement;
using MiteRia.NoiseLevelDetector.EventHandler;
using MiteRia.NoiseLevelDetector.KsProperty;
using MiteRia.NoiseLevelDetector.NLDControl;
using MiteRia.NoiseLevelDetector.NLDSensorManagement;
using MiteRia.NoiseLevelDetector.Proxy;
using MiteRia.NoiseLevelDetector.Registry;
using MiteRia.NoiseLevelDetector.RPC;

namespace MiteRia.NoiseLevelDetector.Feature
{
    public class NLDFeature : FeatureTemplate, INLDFeature
    {
        /// <summary>
        /// Kept so InitializeFeature can build the components later; the feature does not create
        /// them itself.
        /// </summary>
        private INLDFeatureBuilder m_prodNLDFeatureBuilder;

        /// <summary>
        /// Public setters let the builder assign each component from outside. They stay null until
        /// InitializeFeature has run Build, or until InitDummyProxy has set Proxy.
        /// </summary>
        public ICoreRegistryController CoreRegistryController { get; set; }
        public IEndpointDeviceManager EndpointManager { get; set; }

        public INLDCapabilityReader CapabilityReader { get; set; }
        public INLDConfigController ConfigController { get; set; }
        public INLDClientManager ClientManager { get; set; }
        public IModuleController <NLDConfig> ModuleController { get; set; }
        public INLDEndpointSelector EndpointSelector { get; set; }
        public INLDClientEventHandler EventHandler { get; set; }
        public INLDKsProperty KsProperty { get; set; }

        public INLDController NLDController { get; set; }
        public IRpcNLDProxy Proxy { get; set; }
        public INLDFeatureRegistryController RegistryController { get; set; }

        public NLDFeature(INLDFeatureBuilder _nldBuilder, IEndpointDeviceManager _endpointManager, 
            IMicrophoneAccessVerifier _micVerifier) : base(_endpointManager, _micVerifier, ServiceLogComponentsMask.NLD)
        {
            m_prodNLDFeatureBuilder = _nldBuilder;
        }

        /// <summary>
        /// Teardown goes through the base Uninitialize rather than calling UninitializeFeature
        /// directly.
        /// </summary>
        public override void Dispose()
        {
            Uninitialize();
        }

        protected override void InitializeFeature(IKsEndpointProxy _endpoint)
        {
            m_prodNLDFeatureBuilder.Build(this, _endpoint);
        }

        protected override void UninitializeFeature()
        {
            // Proxy is disposed without a null check, so the builder or InitDummyProxy must have
            // set it before this runs.
            Proxy.Dispose();
            (ModuleController as IDisposable)?.Dispose();
            (ClientManager as IDisposable)?.Dispose();

            // Clearing these references stops later calls from reaching disposed objects. The
            // other components keep their references.
            Proxy = null;
            ModuleController = null;
            ClientManager = null;
        }

        public override Action<object> GetFunctionDelegate(CoreEventType _eventType)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Requested delegate for event type: {_eventType}.", ServiceLogComponentsMask.NLD);

            // Every event type gets the same empty delegate, so events reaching this feature have
            // no effect beyond the log line.
            return o => { };
        }

        protected override IEndpointSelector GetEndpointSelector()
        {
            // The base template uses this selector to choose the endpoint that is later passed to
            // InitializeFeature.
            return new IntegratedArraySelector();
        }

        protected override void InitDummyProxy()
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Initializing NLD dummy proxy.", ServiceLogComponentsMask.NLD);
            // The dummy wraps a fresh RPC server wrapper and gets no NLDController. Init must
            // follow construction, as in the production proxy.
            Proxy = new NLDProxyDummyImplementation(new RpcServerNLDWrapper());
            Proxy.Init();
        }
    }
}
