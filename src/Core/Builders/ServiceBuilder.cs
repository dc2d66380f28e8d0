/*
 * Assembles a ServiceCore step by step. Each public Build* method creates one component through an
 * overridable factory method, runs it via AudioServiceLogger.Instance.LogAndInvoke with the
 * builder's type name, and stores the result on the shared m_serviceCore. Subclasses must supply
 * the registry and storage controllers and may replace the other factories. Later steps read what
 * earlier ones stored, so callers must keep this order: the scheduler before the notification
 * client and endpoint manager, the notification client before the device enumerator, registry and
 * storage before file loggers, and the components before BuildFeatures. GetServiceCore hands out
 * the result and starts a fresh core.
 */
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Core.Controllers.StorageControl;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes.ComInterfaces;
using MiteRia.EndpointTracking;
using MiteRia.Logger;
using MiteRia.Proxy;
using MiteRia.RpcService;
using MiteRia.ControlModuleWrapper;
using MiteRia.Logger.LoggerSettings;
using MiteRia.MeetingTranscription.Feature;
using MiteRia.Detector.Feature;
using MiteRia.Aca2.Aca2Feature;
using MiteRia.NoiseLevelDetector.Feature;
using MiteRia.Feature.Wov;
using MiteRia.Aca.Feature;


namespace MiteRia.Core.Builders
{
    public abstract class ServiceBuilder
    {
        public ServiceBuilder()
        {
            m_serviceCore = new ServiceCore();
        }

        public void BuildEndpointActionScheduler()
        {
            m_serviceCore.EndpointActionScheduler = AudioServiceLogger.Instance.LogAndInvoke(
                BuildEndpointActionSchedulerMethod, GetType().Name);
        }

        public void BuildNotificationClient()
        {
            m_serviceCore.NotificationClient = AudioServiceLogger.Instance.LogAndInvoke(
                BuildNotificationClientMethod, GetType().Name);
        }

        public void BuildDeviceEnumerator()
        {
            m_serviceCore.DeviceEnumerator = AudioServiceLogger.Instance.LogAndInvoke(
                BuildDeviceEnumeratorMethod, GetType().Name);
            // Registers whatever NotificationClient is stored at this moment, so
            // BuildNotificationClient must run first; registration is skipped when the factory
            // produced no enumerator.
            m_serviceCore.DeviceEnumerator?.RegisterEndpointNotificationCallback(m_serviceCore.NotificationClient);
        }

        public void BuildMicAccessVerifier()
        {
            m_serviceCore.MicrophoneAccessVerifier = AudioServiceLogger.Instance.LogAndInvoke(
                BuildMicAccessVerifierMethod, GetType().Name);
        }

        public void BuildRegistryController()
        {
            m_serviceCore.RegistryController = AudioServiceLogger.Instance.LogAndInvoke(
               BuildRegistryControllerMethod, GetType().Name);
        }

        public void BuildStorageController()
        {
            m_serviceCore.StorageController = AudioServiceLogger.Instance.LogAndInvoke(
               BuildStorageControllerMethod, GetType().Name);
        }

        public void SetupFileLoggers()
        {
            // The void setup is wrapped in a lambda returning true so it can go through the same
            // LogAndInvoke call as the other steps; the returned value is discarded.
            bool ignored = AudioServiceLogger.Instance.LogAndInvoke(() => { SetupFileLoggersMethod(); return true; }, GetType().Name);
        }


        public void BuildRpcServer()
        {
            m_serviceCore.RpcServer = AudioServiceLogger.Instance.LogAndInvoke(BuildRpcServerMethod, GetType().Name);
            // Init runs only when a server was produced; BuildFeatures later passes feature
            // objects to this same server.
            m_serviceCore?.RpcServer?.Init();
        }

        public void BuildEndpointDeviceManager()
        {
            m_serviceCore.EndpointManager = AudioServiceLogger.Instance.LogAndInvoke(
                BuildEndpointDeviceManagerMethod, GetType().Name);
        }

        public void BuildFeatures()
        {
            // Each feature is initialized and then added to Features in this order; the detector
            // must exist before ACA2 because ACA2's builder takes the detector instance.
            var meetingTranscriptionFeature = new MeetingTranscriptionFeature(new MeetingTranscriptionFeatureBuilder(m_serviceCore));
            meetingTranscriptionFeature.Initialize();
            m_serviceCore.Features.Add(meetingTranscriptionFeature);
            var detectorFeature = new DetectorFeature(new DetectorFeatureBuilder(m_serviceCore), m_serviceCore.EndpointManager, m_serviceCore.MicrophoneAccessVerifier);
            detectorFeature.Initialize();
            m_serviceCore.Features.Add(detectorFeature);
            var aca2Feature = new Aca2Feature(new Aca2FeatureBuilder(m_serviceCore, detectorFeature), m_serviceCore.EndpointManager, m_serviceCore.MicrophoneAccessVerifier);
            aca2Feature.Initialize();
            m_serviceCore.Features.Add(aca2Feature);
            var nldFeature = new NLDFeature(new NLDFeatureBuilder(m_serviceCore), m_serviceCore.EndpointManager,
                m_serviceCore.MicrophoneAccessVerifier);
            nldFeature.Initialize();
            m_serviceCore.Features.Add(nldFeature);
            var acaFeature = new AcaFeature(new AcaFeatureBuilder(m_serviceCore), new AcaFeatureMockBuilder());
            acaFeature.Initialize();
            m_serviceCore.Features.Add(acaFeature);
            // Both ACA and WoV are handed to the RPC server, ACA first; with no server both calls
            // are skipped.
            m_serviceCore.RpcServer?.SetProxy(acaFeature);
            // WoV is built from the core's IoctlManager, storage controller and scheduler, and
            // unlike the earlier features it is added to Features before its Initialize call.
            var wovFeature = new WovFeature(m_serviceCore.IoctlManager, m_serviceCore.StorageController, m_serviceCore.EndpointActionScheduler);
            m_serviceCore.Features.Add(wovFeature);
            wovFeature.Initialize();
            m_serviceCore.RpcServer?.SetProxy(wovFeature);
        }

        public IServiceCore GetServiceCore()
        {
            // Hands out the built core and replaces it with a new ServiceCore, so later Build*
            // calls fill the new core and never touch the one returned.
            var ret = m_serviceCore;
            m_serviceCore = new ServiceCore();
            return ret;
        }

        protected abstract ICoreRegistryController BuildRegistryControllerMethod();

        protected abstract ICoreStorageController BuildStorageControllerMethod();

        protected virtual IMicrophoneAccessVerifier BuildMicAccessVerifierMethod()
        {
            return new MicrophoneAccessVerifier();
        }

        protected virtual IRpcServer BuildRpcServerMethod()
        {
            return new RpcServerWrapper();
        }

        protected virtual IEndpointActionScheduler BuildEndpointActionSchedulerMethod()
        {
            return new EndpointActionScheduler();
        }

        protected virtual IMMNotificationClient BuildNotificationClientMethod()
        {
            // Reads the scheduler already stored on the core, so BuildEndpointActionScheduler must
            // run before BuildNotificationClient.
            return new MMNotificationClient(m_serviceCore.EndpointActionScheduler);
        }

        protected virtual IMMDeviceEnumerator BuildDeviceEnumeratorMethod()
        {
            return (IMMDeviceEnumerator)new MMDeviceEnumerator();
        }

        protected virtual IEndpointDeviceManager BuildEndpointDeviceManagerMethod()
        {
            // Also depends on the scheduler built earlier; the proxy factory gives every endpoint
            // wrapper one shared KsPropertyWrapper.
            return new EndpointDeviceManager(m_serviceCore.EndpointActionScheduler, new KsEndpointProxyExFactory(new KsPropertyWrapper()), new EndpointDeviceManagerWrapper());
        }

        protected virtual void SetupFileLoggersMethod()
        {
            // File logging is added only when the registry enables it; the level and mask below
            // are applied either way. With CoreRegistryController the flag defaults to false, the
            // level to -1, and an invalid mask falls back to All.
            if (m_serviceCore.RegistryController.GetLoggingToFileEnabled())
            {
                AudioServiceLogger.Instance.SubscribeProvider(
                    new FileLogger(m_serviceCore.StorageController.MutableStorage));
            }

            int serviceLogLevel = m_serviceCore.RegistryController.GetServiceLogLevel();
            ServiceLogComponentsMask logComponentsMask = m_serviceCore.RegistryController.GetServiceLogComponentsMask();
            AudioServiceLogger.Instance.SetConfiguration(LoggerSettingsFactory.CreateLoggerSetting(serviceLogLevel, logComponentsMask));
        }

        /// <summary>
        /// Protected so that subclass factory methods can read components built in earlier steps;
        /// GetServiceCore replaces it.
        /// </summary>
        protected IServiceCore m_serviceCore;
    }
}
