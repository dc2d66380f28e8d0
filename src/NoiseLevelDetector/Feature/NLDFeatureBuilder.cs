/*
 * Wires a noise-level feature's components in dependency order. It first copies the core services
 * from the service core, then creates each component from ones built earlier, and ends with an RPC
 * proxy that it initializes. BuildModuleController is the only step that queries the device: it
 * reads the endpoint's mode capabilities. It throws if the endpoint is missing or the query fails,
 * and then the controller and proxy are left unset.
 */
using System;
using System.Collections.Generic;
using MiteRia.Core;
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Core.EndpointManagement;
using MiteRia.NoiseLevelDetector.Capability;
using MiteRia.NoiseLevelDetector.ClientManager;
using MiteRia.NoiseLevelDetector.Configuration;
using MiteRia.NoiseLevelDetector.Controller;
using MiteRia.NoiseLevelDetector.DataTypes;
using MiteRia.NoiseLevelDetector.EndpointManagement;
using MiteRia.NoiseLevelDetector.EventHandler;
using MiteRia.NoiseLevelDetector.KsProperty;
using MiteRia.NoiseLevelDetector.NLDSensorManagement;
using MiteRia.NoiseLevelDetector.Proxy;
using MiteRia.NoiseLevelDetector.Registry;
using MiteRia.NoiseLevelDetector.RPC;


namespace MiteRia.NoiseLevelDetector.Feature
{
    public class NLDFeatureBuilder : INLDFeatureBuilder
    {
        private readonly object m_lock = new object();
        private readonly IServiceCore m_serviceCore;

        public NLDFeatureBuilder(IServiceCore _serviceCore)
        {
            m_serviceCore = _serviceCore;
        }

        /// <summary>
        /// Order matters because each step reads properties set by earlier ones. For example,
        /// ClientManager needs EventHandler and ConfigController, and ModuleController needs
        /// EndpointSelector, CapabilityReader, KsProperty, RegistryController and ClientManager.
        /// The proxy needs NLDController.
        /// </summary>
        public void Build(INLDFeature _nldFeature, IKsEndpointProxy _endpointProxy)
        {
            // These two must be assigned first, since BuildRegistryController wraps
            // CoreRegistryController.
            _nldFeature.CoreRegistryController = m_serviceCore.RegistryController;
            _nldFeature.EndpointManager = m_serviceCore.EndpointManager;

            BuildEventHandler(_nldFeature);
            BuildRegistryController(_nldFeature);
            BuildKsProperty(_nldFeature);
            BuildCapabilityReader(_nldFeature);
            BuildEndpointSelector(_nldFeature, _endpointProxy);
            BuildConfigController(_nldFeature);
            BuildClientManager(_nldFeature);
            BuildModuleController(_nldFeature);
            BuildController(_nldFeature);
            BuildProxy(_nldFeature);
        }

        private void BuildEventHandler(INLDFeature _nldFeature)
        {
            _nldFeature.EventHandler = new NLDClientBroadcastEventHandler();
        }

        private void BuildRegistryController(INLDFeature _nldFeature)
        {
            _nldFeature.RegistryController = new NLDFeatureRegistryController(_nldFeature.CoreRegistryController);
        }

        private void BuildConfigController(INLDFeature _nldFeature)
        {
            _nldFeature.ConfigController = new NLDConfigController();
        }

        private void BuildClientManager(INLDFeature _nldFeature)
        {
            // Each build gets its own client factory. The config controller is shared with the
            // NLDController built later.
            _nldFeature.ClientManager = new NLDClientManager(_nldFeature.EventHandler,
                new NLDClientFactory(), _nldFeature.ConfigController);
        }

        private void BuildModuleController(INLDFeature _nldFeature)
        {
            // The selector simply returns the endpoint given to Build, so a null endpoint there
            // ends the build here.
            var nldEndpoint = _nldFeature.EndpointSelector.GetNLDEndpoint();
            if (nldEndpoint == null)
            {
                throw new Exception("Failed to get NLD endpoint.");
            }

            // The capability reader fills this map through the ref parameter, keyed by GUID with a
            // list of GUIDs for each key. The module controller then receives it as the set of
            // available modes.
            var modes = new Dictionary<Guid, List<Guid>>();
            var status = _nldFeature.CapabilityReader.NLDDetectorGetCaps(nldEndpoint, ref modes);

            // Any status other than success aborts the build. ModuleController, NLDController and
            // Proxy are then never assigned.
            if (status != CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                throw new Exception($"Failed to query mode capabilities: {status}.");
            }

            _nldFeature.ModuleController = new NLDModuleController(_nldFeature.RegistryController, 
                _nldFeature.KsProperty, nldEndpoint, _nldFeature.ClientManager, modes);
        }

        private void BuildController(INLDFeature _nldFeature)
        {
            _nldFeature.NLDController = new NLDController(_nldFeature.ClientManager, _nldFeature.ModuleController,
                _nldFeature.ConfigController);
        }

        private void BuildProxy(INLDFeature _nldFeature)
        {
            // The proxy forwards to NLDController, so BuildController must run before this step.
            // Init is called right after construction.
            _nldFeature.Proxy = new NLDProxyProductionImplementation(new RpcServerNLDWrapper(), _nldFeature.NLDController);
            _nldFeature.Proxy.Init();
        }

        private void BuildKsProperty(INLDFeature _nldFeature)
        {
            _nldFeature.KsProperty = new NLDKsProperty();
        }

        private void BuildEndpointSelector(INLDFeature _nldFeature, IKsEndpointProxy _endpointProxy)
        {
            // The endpoint chosen by the feature's base selection is stored as is, with no checks.
            _nldFeature.EndpointSelector = new NLDEndpointSelector(_endpointProxy);
        }

        private void BuildCapabilityReader(INLDFeature _nldFeature)
        {
            // The capability reader talks through the KsProperty component, so BuildKsProperty
            // must run before this.
            _nldFeature.CapabilityReader = new NLDCapabilityReader(_nldFeature.KsProperty);
        }
    }
}
