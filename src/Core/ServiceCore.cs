/*
 * Holds the service's components, which are assigned from outside through public properties, and
 * relays service-control events to features. A session logoff, power or monitor power notification
 * is logged, then passed through a handler property to NotifyFeatures. NotifyFeatures asks each
 * feature in Features for a delegate for that event type and invokes only those it gets. Dispose
 * shuts the components down and clears the feature list, so the instance is meant to be disposed
 * once its hosting service stops.
 */
namespace MiteRia.Core
{
    using System;
    using System.Collections.Generic;
    using MiteRia.Feature;
    using System.ServiceProcess;
    using MiteRia.Core.Controllers;
    using MiteRia.Core.DataTypes;
    using MiteRia.Core.Controllers.RegistryControl;
    using MiteRia.Core.Controllers.StorageControl;
    using MiteRia.Core.EndpointManagement;
    using MiteRia.DataTypes;
    using MiteRia.DataTypes.ComInterfaces;
    using MiteRia.EndpointTracking;
    using MiteRia.Logger;
    using MiteRia.Proxy;
    using MiteRia.Controllers.IoctlControl;

    public class ServiceCore : IServiceCore, IDisposable, IServiceController
    {
        public ICoreRegistryController RegistryController { get; set; }
        public ICoreStorageController StorageController { get; set; }
        public IRpcServer RpcServer { get; set; }
        public IEndpointDeviceManager EndpointManager { get; set; }
        public IEndpointActionScheduler EndpointActionScheduler { get; set; }
        public IMMNotificationClient NotificationClient { get; set; }
        public IMMDeviceEnumerator DeviceEnumerator { get; set; }
        public IMicrophoneAccessVerifier MicrophoneAccessVerifier { get; set; }
        public IIoctlManager IoctlManager { get; set; }
        /// <summary>
        /// Features receive events in list order and are disposed and removed by Dispose; the list
        /// itself is created once and never replaced.
        /// </summary>
        public List<IFeature> Features { get; } = new List<IFeature>();

        /// <summary>
        /// Each is an expression-bodied getter that builds a new delegate over this instance on
        /// every access, so it is never null and the ?.Invoke calls in the Handle methods always
        /// reach NotifyFeatures. The argument reaches features as an object boxed from a uint, a
        /// PowerBroadcastStatus or a MonitorPowerState.
        /// </summary>
        public EventHandler<uint> OnSessionLogoff => (_sender, _sid) => NotifyFeatures(CoreEventType.SessionLogoff, _sid);
        public EventHandler<PowerBroadcastStatus> OnPowerEvent => (_sender, _status) => NotifyFeatures(CoreEventType.PowerEvent, _status);
        public EventHandler<MonitorPowerState> OnMonitorPowerEvent => (_sender, _state) => NotifyFeatures(CoreEventType.MonitorPowerEvent, _state);

        /// <summary>
        /// Hands the event to each feature that returns a handler for its type.
        /// </summary>
        private void NotifyFeatures(CoreEventType _eventType, object _argument)
        {
            // A feature that returns null for this event type is skipped. An exception from one
            // feature's delegate propagates out of ForEach, so features later in the list are not
            // notified of that event.
            Features.ForEach(feature => feature.GetFunctionDelegate(_eventType)?.Invoke(_argument));
        }

        /// <summary>
        /// Tears down in a fixed order: RPC first so no new remote calls arrive, then the features, then storage,
        /// registry and mic checks, then device notifications, with the endpoint manager and
        /// scheduler last. Each member is nulled so a second Dispose is a no-op.
        /// </summary>
        public void Dispose()
        {
            RpcServer?.Deinit();

            // Features that do not implement IDisposable are only dropped from the list by the
            // Clear that follows.
            Features.ForEach(feature => (feature as IDisposable)?.Dispose());
            Features.Clear();

            (StorageController as IDisposable)?.Dispose();
            StorageController = null;

            (RegistryController as IDisposable)?.Dispose();
            RegistryController = null;

            MicrophoneAccessVerifier?.Dispose();
            MicrophoneAccessVerifier = null;

            // Unregistering needs both the enumerator and the client still alive, so it runs
            // before either is disposed and nulled; with no client set, nothing is unregistered.
            if (NotificationClient != null)
            {
                DeviceEnumerator?.UnregisterEndpointNotificationCallback(NotificationClient);
            }
            (NotificationClient as IDisposable)?.Dispose();
            NotificationClient = null;

            (DeviceEnumerator as IDisposable)?.Dispose();
            DeviceEnumerator = null;

            (EndpointManager as IDisposable)?.Dispose();
            EndpointManager = null;

            EndpointActionScheduler?.Dispose();
            EndpointActionScheduler = null;

            (IoctlManager as IDisposable)?.Dispose();
            IoctlManager = null;
        }

        public void HandleMonitorPowerEvent(MonitorPowerState _state)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                $"Received monitor power event: {_state}.",
                ServiceLogComponentsMask.AudioService);
            OnMonitorPowerEvent?.Invoke(this, _state);
        }

        public bool HandlePowerEvent(PowerBroadcastStatus _powerStatus)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                $"Handling power event: {_powerStatus}.",
                ServiceLogComponentsMask.AudioService);
            OnPowerEvent?.Invoke(this, _powerStatus);

            // The result depends neither on the status nor on how features handled it; every power
            // status gets true.
            return true;
        }

        public void HandleSessionLogoff(uint _sid)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                $"Handling session logoff: {_sid}.",
                ServiceLogComponentsMask.AudioService);
            OnSessionLogoff?.Invoke(this, _sid);
        }
    }
}
