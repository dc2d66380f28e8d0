/*
 * Gathers every collaborator of the feature as settable properties, so one object can be passed to
 * IAcaFeatureBuilder.Build to be filled in. After that, the same object is handed around as the
 * single holder of controllers, managers, proxies and configurators. Plain get/set properties
 * impose no order on assignment, so each component can be set or replaced on its own.
 */
using System.Collections.Generic;
using MiteRia.Aca.AcaDetectorDll;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.AcaStreamManagement;
using MiteRia.Aca.AcaStreamManagement.StreamConfigurators;
using MiteRia.Aca.Capability;
using MiteRia.Aca.EndpointManagement;
using MiteRia.Aca.KsProperty;
using MiteRia.Aca.Notification;
using MiteRia.Aca.Registry;
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Core.DriverRelatedStuff;
using MiteRia.Core.EndpointManagement;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Feature;
using MiteRia.Proxy.AcaProxy;

namespace MiteRia.Aca.Feature
{
    /// <summary>
    /// Extends IFeature, so it can be used wherever the general feature contract is expected.
    /// </summary>
    public interface IAcaFeature : IFeature
    {
        /// <summary>
        /// Shared core services: the registry, endpoints and the IOCTL channel.
        /// </summary>
        ICoreRegistryController CoreRegistryController { get; set; }
        IEndpointDeviceManager EndpointManager { get; set; }
        IIntelIOCTLControl IoctlControl { get; set; }
        IAcaCapabilityBuffer CapabilityBuffer { get; set; }
        IAcaCapabilityReader CapabilityReader { get; set; }
        /// <summary>
        /// The detector is reached two ways: through the single API and through per-library client
        /// wrappers held by the manager.
        /// </summary>
        IAcaDetectorDllApi DetectorDllApi { get; set; }
        IAcaDetectorDllClientManager DetectorDllClientManager { get; set; }
        IAcaEndpointSelector EndpointSelector { get; set; }
        IAcaKsProperty KsProperty { get; set; }
        IModeManager ModeManager { get; set; }
        IAcaNotificationHandler NotificationHandler { get; set; }
        IAcaNotificationsManager NotificationsManager { get; set; }
        IAcaProxy Proxy { get; set; }
        IAcaFeatureRegistryController RegistryController { get; set; }
        IAcaRequestFactory RequestFactory { get; set; }
        IAcaRequestManager RequestManager { get; set; }
        /// <summary>
        /// List order is the only ordering kept here; the ConfiguratorType of each entry separates
        /// global steps from per-request steps.
        /// </summary>
        List<IAcaStreamConfigurator> StreamConfigurators { get; set; }
        IAcaStreamController StreamController { get; set; }
    }
}
