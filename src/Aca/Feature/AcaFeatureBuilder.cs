/*
 * Wires up the ACA feature. It first copies the service-core services onto the feature, then
 * builds each component in turn, storing it on the feature so that later steps can read it. The
 * order of calls in Build is therefore a dependency order. Moving a step ahead of what it reads
 * would pass an unset value into a constructor.
 */
using System;

using MiteRia.Aca.AcaDetectorDll;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.AcaStreamManagement;
using MiteRia.Aca.AcaStreamManagement.StreamConfigurators;
using MiteRia.Aca.Capability;
using MiteRia.Aca.DataTypes;
using MiteRia.Aca.EndpointManagement;
using MiteRia.Aca.KsProperty;
using MiteRia.Aca.Notification;
using MiteRia.Aca.Proxy;
using MiteRia.Aca.Registry;
using MiteRia.Controllers.StreamAndNotifications;
using MiteRia.Core;
using MiteRia.Core.DriverRelatedStuff;
using MiteRia.ControlModuleWrapper;
using MiteRia.ControlModuleWrapper.DllClientWrapper;
using MiteRia.DataTypes;
using MiteRia.OedNotifications;
using MiteRia.WovNotification;
using MiteRia.Proxy.ClientsCleaner;

namespace MiteRia.Aca.Feature
{
    public class AcaFeatureBuilder : IAcaFeatureBuilder
    {
        private IServiceCore m_serviceCore;
        public AcaFeatureBuilder(IServiceCore _serviceCore)
        {
            m_serviceCore = _serviceCore;
        }
        /// <summary>
        /// Ordering rules: the core registry comes before the registry controller, which the DLL
        /// manager reads. KsProperty comes before the capability reader and the firmware blob
        /// configurator. The DLL manager comes before the DLL API, which the configurators,
        /// notification handler and proxy use. The mode and notifications managers come before the
        /// configurators, and the endpoint selector and configurators come before the stream
        /// controller. The stream controller comes before the request manager, which the request
        /// factory, notification handler and proxy need.
        /// </summary>
        public void Build(IAcaFeature _acaFeature)
        {
            _acaFeature.CoreRegistryController = m_serviceCore.RegistryController;
            // The ACA feature uses the Oed IOCTL control.
            _acaFeature.IoctlControl = m_serviceCore.IoctlManager.GetIoctlControl(IoctlControlType.Oed);
            _acaFeature.EndpointManager = m_serviceCore.EndpointManager;

            BuildRegistryController(_acaFeature);
            BuildKsProperty(_acaFeature);
            BuildDetectorDllClientManager(_acaFeature);
            BuildDetectorDllApi(_acaFeature);
            BuildCapabilityBuffer(_acaFeature);
            BuildCapabilityReader(_acaFeature);
            BuildEndpointSelector(_acaFeature);
            BuildModeManager(_acaFeature);
            BuildNotificationsManager(_acaFeature);
            BuildStreamConfigurators(_acaFeature);
            BuildStreamController(_acaFeature);
            BuildRequestManager(_acaFeature);
            BuildRequestFactory(_acaFeature);
            BuildNotificationHandler(_acaFeature);
            BuildProxy(_acaFeature);
        }

        private void BuildDetectorDllClientManager(IAcaFeature _acaFeature)
        {
            // Only the manager is built here. LoadClientWrappers is not called in this builder, so
            // the module map stays empty until something loads it.
            var loader = new DllClientWrapperLoader<IAcaDetectorDllClientWrapper>(new AcaDetectorDllClientWrapperFactory());
            _acaFeature.DetectorDllClientManager = new AcaDetectorDllClientManager(_acaFeature.RegistryController, loader);
        }

        private void BuildDetectorDllApi(IAcaFeature _acaFeature)
        {
            _acaFeature.DetectorDllApi = new AcaDetectorDllApi(_acaFeature.DetectorDllClientManager);
        }

        private void BuildRegistryController(IAcaFeature _acaFeature)
        {
            _acaFeature.RegistryController =
                new AcaFeatureRegistryController(_acaFeature.CoreRegistryController);
        }

        private void BuildCapabilityBuffer(IAcaFeature _acaFeature)
        {
            _acaFeature.CapabilityBuffer = new AcaCapabilityBuffer();
        }

        private void BuildCapabilityReader(IAcaFeature _acaFeature)
        {
            _acaFeature.CapabilityReader = new AcaCapabilityReader(_acaFeature.KsProperty);
        }

        private void BuildEndpointSelector(IAcaFeature _acaFeature)
        {
            IAcaEndpointSelectionPolicy _endpointSelectorPolicy = new IntegratedArraySelectionPolicy();
            _acaFeature.EndpointSelector = new AcaEndpointSelector(_endpointSelectorPolicy, _acaFeature.EndpointManager);
        }

        private void BuildRequestFactory(IAcaFeature _acaFeature)
        {
            // Reads RequestManager, so this step must follow BuildRequestManager.
            _acaFeature.RequestFactory = new AcaRequestFactory(_acaFeature.RequestManager.SeppukuMethod);
        }

        private void BuildModeManager(IAcaFeature _acaFeature)
        {
            _acaFeature.ModeManager = new ModeManager();
        }

        private void BuildNotificationHandler(IAcaFeature _acaFeature)
        {
            _acaFeature.NotificationHandler =
                new AcaNotificationHandler(_acaFeature.DetectorDllApi, _acaFeature.RequestManager);
        }

        private void BuildNotificationsManager(IAcaFeature _acaFeature)
        {
            // The lambda reads IoctlControl when it is called, not now, so a later change to the
            // feature's IoctlControl is still seen.
            var notificationHandler =
                new QueueNotificationHandler(MiteRia.DataTypes.OedNotificationTypes.OedNotificationsHandlingModes.Single,
                    () => _acaFeature.IoctlControl,
                    IOCTL_FEATURE.FEATURE_ACA,
                    new OedNotificationFactory());
            _acaFeature.NotificationsManager = new AcaNotificationsManager(notificationHandler);
        }

        private void BuildProxy(IAcaFeature _acaFeature)
        {
            _acaFeature.Proxy = new AcaProxyProductionImplementation(
                _acaFeature.RequestFactory,
                _acaFeature.RequestManager,
                _acaFeature.DetectorDllApi,
                _acaFeature.CapabilityBuffer,
                _acaFeature.CapabilityReader,
                _acaFeature.EndpointSelector);
        }


        private void BuildRequestManager(IAcaFeature _acaFeature)
        {
            _acaFeature.RequestManager = new AcaRequestManager(
                _acaFeature.StreamController,
                new PhantomClientsCleaner(new ProcessWrapper(), 120000));
        }

        private void BuildStreamConfigurators(IAcaFeature _acaFeature)
        {
            // These configurators go into the feature's collection, which the stream controller
            // receives in the next step.
            _acaFeature.StreamConfigurators.Add(new AcaNotificationHandleConfigurator(
                    _acaFeature.IoctlControl, _acaFeature.NotificationsManager));

            _acaFeature.StreamConfigurators.Add(new AcaModeConfigurator(_acaFeature.ModeManager));

            _acaFeature.StreamConfigurators.Add(new BasicAcaFwBlobConfigurator(_acaFeature.KsProperty, _acaFeature.IoctlControl, _acaFeature.DetectorDllApi));
        }

        private void BuildStreamController(IAcaFeature _acaFeature)
        {
            // Receives the collection that BuildStreamConfigurators has just filled, not a copy
            // made earlier.
            _acaFeature.StreamController = new AcaStreamController(_acaFeature.EndpointSelector,
                _acaFeature.StreamConfigurators);
        }

        private void BuildKsProperty(IAcaFeature _acaFeature)
        {
            var intelKsPropertyWrapper = new KsPropertyWrapper();
            // KsPropertyWrapper sits under AcaKsProperty, which the capability reader and firmware
            // blob configurator share.
            _acaFeature.KsProperty = new AcaKsProperty(intelKsPropertyWrapper);
        }
    }
}
