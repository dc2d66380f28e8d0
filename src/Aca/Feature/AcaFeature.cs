/*
 * Wires up and starts the ACA detection stack as a feature. Initialize passes itself to the
 * production builder, then selects an endpoint, reads mode capabilities, loads detector client
 * wrappers, seeds the mode manager and starts notifications with the handler subscribed;
 * IsInitialized becomes true only if every step finishes. Uninitialize disposes the request
 * manager, detaches and stops notifications, and passes itself to m_mockAcaFeatureBuilder. Errors
 * in either direction are caught and logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using MiteRia.Aca.AcaDetectorDll;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.AcaStreamManagement.StreamConfigurators;
using MiteRia.Aca.Capability;
using MiteRia.Aca.EndpointManagement;
using MiteRia.Aca.Notification;
using MiteRia.Aca.Registry;
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Core.DataTypes;
using MiteRia.Core.EndpointManagement;
using MiteRia.Core.DriverRelatedStuff;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Logger;
using MiteRia.Proxy.AcaProxy;
using MiteRia.Aca.KsProperty;
using MiteRia.Feature;
using MiteRia.Aca.AcaStreamManagement;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.Feature
{
    public class AcaFeature : IAcaFeature, IFeature, IDisposable
    {
        public string Name
        {
            get { return m_name; }
        }

        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Initialize reads these properties only after m_prodAcaFeatureBuilder.Build(this) runs;
        /// any one still null there throws inside the try and leaves IsInitialized false.
        /// </summary>
        public ICoreRegistryController CoreRegistryController { get; set; }
        public IEndpointDeviceManager EndpointManager { get; set; }
        public IIntelIOCTLControl IoctlControl { get; set; }
        public IAcaCapabilityBuffer CapabilityBuffer { get; set; }
        public IAcaCapabilityReader CapabilityReader { get; set; }
        public IAcaDetectorDllApi DetectorDllApi { get; set; }
        public IAcaDetectorDllClientManager DetectorDllClientManager { get; set; }
        public IAcaEndpointSelector EndpointSelector { get; set; }
        public IAcaKsProperty KsProperty { get; set; }
        public IModeManager ModeManager { get; set; }
        public IAcaNotificationHandler NotificationHandler { get; set; }
        public IAcaNotificationsManager NotificationsManager { get; set; }
        public IAcaProxy Proxy { get; set; }
        public IAcaFeatureRegistryController RegistryController { get; set; }
        public IAcaRequestFactory RequestFactory { get; set; }
        public IAcaRequestManager RequestManager { get; set; }
        public List<IAcaStreamConfigurator> StreamConfigurators { get; set; }
        public IAcaStreamController StreamController { get; set; }

        private const string m_name = "AcaFeature";
        private IAcaFeatureBuilder m_prodAcaFeatureBuilder;
        private IAcaFeatureBuilder m_mockAcaFeatureBuilder;
        /// <summary>
        /// Guards Dispose so that repeated calls run Uninitialize once; direct Uninitialize calls
        /// are not counted.
        /// </summary>
        bool m_disposed = false;

        public AcaFeature(IAcaFeatureBuilder _acaBuilder, IAcaFeatureBuilder _mockAcaBuilder)
        {
            IsInitialized = false;
            m_prodAcaFeatureBuilder = _acaBuilder;
            m_mockAcaFeatureBuilder = _mockAcaBuilder;

            // StreamConfigurators is the only property set before any builder runs, and it starts
            // empty.
            StreamConfigurators = new List<IAcaStreamConfigurator>();
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                Uninitialize();
                m_disposed = true;
            }
        }

        public void Initialize()
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "Initializing feature: " + Name + ".", ServiceLogComponentsMask.AudioService);

            try
            {
                m_prodAcaFeatureBuilder.Build(this);

                var acaEndpoint = EndpointSelector.GetAcaEndpoint();

                if (acaEndpoint == null)
                {
                    // Without an endpoint there is nothing to query capabilities from, so
                    // initialization stops here.
                    throw new Exception("Failed to get ACA endpoint.");
                }

                Dictionary<Guid, List<Guid>> modeCapabilities = new Dictionary<Guid, List<Guid>>();

                AcaStatus status = CapabilityReader.AcaDetectorGetCaps(acaEndpoint, ref modeCapabilities);

                // A failed capability read is only logged; ModeManager is still initialized with
                // whatever the dictionary holds after the call.
                if (status != AcaStatus.AcaStatusSuccess)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to query mode capabilities: {status}.", ServiceLogComponentsMask.AudioService);
                }

                if (!DetectorDllClientManager.LoadClientWrappers())
                {
                    throw new Exception("Failed to load detector dll client wrappers.");
                }

                ModeManager.Initialize(modeCapabilities);

                if (!NotificationsManager.Initialize())
                {
                    throw new Exception("Failed to initialize notifications manager.");
                }

                // The handler is attached only after the notifications manager has initialized,
                // and this is the last step before IsInitialized is set.
                NotificationsManager.OnAcaEventNotificationReceived +=
                    NotificationHandler.HandleAcaNotificationReceived;

                IsInitialized = true;
            }
            catch (Exception ex)
            {
                // Every failure ends here and is logged at info level; the caller learns of it
                // only from IsInitialized.
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Failed to initialize {Name} feature:\n{ex}.", ServiceLogComponentsMask.AudioService);
                IsInitialized = false;
            }

            AudioServiceLogger.Instance.LogInfoMessage(
                $"{Name} is initialized: {IsInitialized}.", ServiceLogComponentsMask.AudioService);
        }

        public void Uninitialize()
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "Uninitializing feature: " + Name + ".", ServiceLogComponentsMask.AudioService);

            try
            {
                (RequestManager as IDisposable)?.Dispose();
                // The request manager is disposed before notifications stop, when it implements
                // IDisposable, and then the reference is dropped.
                RequestManager = null;

                NotificationsManager.OnAcaEventNotificationReceived -=
                    NotificationHandler.HandleAcaNotificationReceived;

                NotificationsManager.Uninitialize();

                // Runs last, so an exception in any earlier step skips it; that exception is
                // logged at info level and not rethrown.
                m_mockAcaFeatureBuilder.Build(this);
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Failed to uninitialize {Name} feature:\n{ex}.", ServiceLogComponentsMask.AudioService);
            }
        }

        public Action<object> GetFunctionDelegate(CoreEventType _eventType)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Requested delegate for event type: {_eventType}.",
                                                       ServiceLogComponentsMask.AudioService);

            // Every event type gets the same delegate, which ignores its argument and does
            // nothing.
            return _ => { };
        }
    }
}
