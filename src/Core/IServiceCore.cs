/*
 * Declares the disposable service core. It holds the shared components as settable properties:
 * registry, storage, endpoint action scheduling, device enumeration and notification, microphone
 * access, endpoint management, RPC server and IOCTL manager. It also exposes a read-only feature
 * list and handles power, monitor power and session logoff events.
 */
namespace MiteRia.Core
{
    using System;
    using System.Collections.Generic;
    using MiteRia.Feature;
    using MiteRia.Core.Controllers.RegistryControl;
    using MiteRia.Core.Controllers.StorageControl;
    using MiteRia.DataTypes;
    using MiteRia.DataTypes.ComInterfaces;
    using MiteRia.EndpointTracking;
    using MiteRia.Proxy;
    using System.ServiceProcess;
    using MiteRia.Core.EndpointManagement;
    using MiteRia.Controllers.IoctlControl;

    /// <summary>
    /// The interface that is implemented by Service Core
    /// </summary>
    public interface IServiceCore : IDisposable
    {
        ICoreRegistryController RegistryController { get; set; }

        ICoreStorageController StorageController { get; set; }

        IEndpointActionScheduler EndpointActionScheduler { get; set; }

        IMMNotificationClient NotificationClient { get; set; }

        IMMDeviceEnumerator DeviceEnumerator { get; set; }

        IMicrophoneAccessVerifier MicrophoneAccessVerifier { get; set; }

        IEndpointDeviceManager EndpointManager { get; set; }

        IRpcServer RpcServer { get; set; }

        IIoctlManager IoctlManager { get; set; }

        /// <summary>
        /// The features BuildFeatures created; disposed right after the RPC server stops.
        /// </summary>
        List<IFeature> Features { get; }

        /// <summary>
        /// Only the power handler returns a bool; the monitor power and logoff handlers return
        /// nothing.
        /// </summary>
        bool HandlePowerEvent(PowerBroadcastStatus _powerStatus);

        void HandleMonitorPowerEvent(MonitorPowerState _state);

        void HandleSessionLogoff(uint _sid);
    }
}
