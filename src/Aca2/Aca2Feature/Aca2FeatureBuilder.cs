/*
 * Assembles the Aca2 feature's components and assigns them to the feature's properties. Several
 * components use the detector feature's RPC proxy, so Build first checks that the detector feature
 * is initialized. If it is not, Build installs a dummy Aca2 proxy so calls get default answers,
 * then blocks on a ManualResetEvent that the detector's Initialized event sets. The components are
 * then built in dependency order, each reading properties written by earlier steps, ending with
 * the real RPC proxy. Dispose unsubscribes from the detector event and releases the wait handle.
 */
using MiteRia.Aca2.AcaClient;
using MiteRia.Aca2.Aca2Config;
using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
using MiteRia.Aca2.Aca2Controlling;
using MiteRia.Aca2.Aca2Registry;
using MiteRia.Aca2.Aca2Result;
using MiteRia.Aca2.RPC;
using MiteRia.Core;
using MiteRia.Detector.Feature;
using MiteRia.Logger;
using System;
using System.Threading;

namespace MiteRia.Aca2.Aca2Feature
{
    public class Aca2FeatureBuilder : IAca2FeatureBuilder
    {
        // Dependent Feature that is required to initialize first
        private IDetectorFeature m_detectorFeature;
        private IServiceCore m_serviceCore;
        /// <summary>
        /// Unsignaled at construction and set by OnDetectorFeatureInitialized. It is reset before
        /// the initialization check and after each wait, so a signal from an earlier initialization
        /// cannot release a later wait.
        /// </summary>
        private ManualResetEvent m_initializationEvent;
        private bool m_disposed = false;

        public Aca2FeatureBuilder(IServiceCore _serviceCore, IDetectorFeature detectorFeature)
        {
            m_serviceCore = _serviceCore;
            m_detectorFeature = detectorFeature;
            m_initializationEvent = new ManualResetEvent(false);
            // The handler stays subscribed for the builder's lifetime; Dispose removes it.
            m_detectorFeature.Initialized += OnDetectorFeatureInitialized;
        }

        /// <param name="_aca2Feature"> Feature to be built by the builder. </param>
        /// <returns> Returns true if Aca feature is built and false if it failed. </returns>
        public bool Build(IAca2Feature _aca2Feature)
        {
            bool featureBuilt = true;

            try
            {
                // Reset happens before IsInitialized is read. If the detector finishes after the
                // check but before the wait, the Set it causes is kept and WaitOne returns at once
                // instead of missing it.
                m_initializationEvent.Reset();
                if (!m_detectorFeature.IsInitialized)
                {
                    // Set dummy proxy to handle incoming calls with default return values
                    _aca2Feature.Aca2RpcProxy = new DummyAca2Proxy(new RpcServerAca2Wrapper());
                    _aca2Feature.Aca2RpcProxy.Init();
                    // Blocks the calling thread, with no timeout, until the detector raises
                    // Initialized.
                    WaitForDetectorFeatureInitialization();
                }

                // Each step reads properties set by earlier ones. The DLL wrapper needs the
                // registry controller, the configurator needs the wrapper, and the module
                // controller needs the configurator, interpreter and client manager. The
                // controller needs most of them, and the proxy needs the controller, so reordering
                // would hand null into constructors.
                BuildAca2RegistryController(_aca2Feature);
                BuildAca2ConfigDllWrapper(_aca2Feature);
                BuildAca2Configurator(_aca2Feature);
                BuildAca2ResultInterpreter(_aca2Feature);
                BuildAca2ConfigController(_aca2Feature);
                BuildAca2ClientManager(_aca2Feature);
                BuildAca2ModuleController(_aca2Feature);
                BuildAca2Controller(_aca2Feature);
                // Overwrites any dummy proxy set above with the real one routed to Aca2Controller.
                BuildAca2RpcProxy(_aca2Feature);

            }
            catch (Exception _ex)
            {
                // Any exception from waiting or building ends up here and is logged. Components
                // built before the failure stay assigned on the feature, and false is returned so
                // the caller can fail.
                featureBuilt = false;
                AudioServiceLogger.Instance.LogInfoMessage($"Failed to build {nameof(Aca2Feature)}, inner msg: {_ex}.", ServiceLogComponentsMask.AudioService);
            }

            return featureBuilt;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Standard dispose pattern: only the managed branch does work, and m_disposed makes
        /// repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    if (m_detectorFeature != null)
                    {
                        m_detectorFeature.Initialized -= OnDetectorFeatureInitialized;
                    }

                    if (m_initializationEvent != null)
                    {
                        m_initializationEvent.Dispose();
                        m_initializationEvent = null;
                    }
                }

                m_disposed = true;
            }
        }

        private void BuildAca2RegistryController(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2RegistryController = new Aca2FeatureRegistryController(m_serviceCore.RegistryController);
        }

        private void BuildAca2ConfigDllWrapper(IAca2Feature _aca2Feature)
        {
            var methods = new Aca2ConfigMethods(_aca2Feature.Aca2RegistryController);
            _aca2Feature.Aca2CfgWrapper = new Aca2ConfigDllWrapper(methods);
        }

        private void BuildAca2Configurator(IAca2Feature _aca2Feature)
        {
            // Uses the detector feature's RPC proxy, which is why Build waits for the detector to
            // initialize first.
            _aca2Feature.Aca2Configurator = new Aca2Configurator(_aca2Feature.Aca2CfgWrapper, m_detectorFeature.RpcProxy);
        }

        private void BuildAca2ResultInterpreter(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2ResultInterpreter = new Aca2ResultInterpreter();
        }

        private void BuildAca2ConfigController(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2ConfigController = new AcaConfigController();
        }

        private void BuildAca2ClientManager(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2ClientManager = new AcaClientManager(_aca2Feature.Aca2ConfigController);
        }

        private void BuildAca2ModuleController(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2ModuleController = new AcaModuleController(m_detectorFeature.RpcProxy,
                                                                          _aca2Feature.Aca2Configurator,
                                                                          _aca2Feature.Aca2ResultInterpreter,
                                                                          _aca2Feature.Aca2ClientManager);
        }

        private void BuildAca2Controller(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2Controller = new Aca2Controller(m_detectorFeature.RpcProxy,
                                                               _aca2Feature.Aca2ClientManager,
                                                               _aca2Feature.Aca2ConfigController,
                                                               _aca2Feature.Aca2ModuleController,
                                                               _aca2Feature.Aca2Configurator,
                                                               _aca2Feature.Aca2CfgWrapper);
        }

        private void BuildAca2RpcProxy(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2RpcProxy = new RpcAca2Proxy(new RpcServerAca2Wrapper(), _aca2Feature.Aca2Controller);
        }

        private void OnDetectorFeatureInitialized(object sender, EventArgs e)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Received signal that {m_detectorFeature.Name} was initialized.", ServiceLogComponentsMask.AudioService);
            // Only signals the event, releasing any Build blocked in
            // WaitForDetectorFeatureInitialization.
            m_initializationEvent.Set();
        }

        private void WaitForDetectorFeatureInitialization()
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Waiting for {m_detectorFeature.Name} to initialize.", ServiceLogComponentsMask.AudioService);
            m_initializationEvent.WaitOne();
            // Resets after waking so the event is unsignaled for the next Build.
            m_initializationEvent.Reset();
            AudioServiceLogger.Instance.LogInfoMessage($"Finished waiting for {m_detectorFeature.Name} to initialize.", ServiceLogComponentsMask.AudioService);
        }
    }
}
