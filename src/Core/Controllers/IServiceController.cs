namespace MiteRia.Core.Controllers
{
    using MiteRia.Core.Controllers.RegistryControl;
    using MiteRia.Core.Controllers.StorageControl;
    using System;
    using MiteRia.DataTypes;
    using MiteRia.EndpointTracking;

    /// <summary>
    /// The IServiceController interface declares all public methods
    /// provided by the Service Controller.
    /// You can register for different events in Core.Controllers.
    /// </summary>
    public interface IServiceController
    {
        /// <summary>
        /// Read-only access to the shared controllers.
        /// </summary>
        ICoreRegistryController RegistryController { get; }

        IMicrophoneAccessVerifier MicrophoneAccessVerifier { get; }

        /// <summary>
        /// Storage Controller. Provides storage for two main directories:
        /// 1) ProgramData path for "Data" attribute of connector-adapter registry.
        /// 2) AppData (appbplat) path for everything else.
        /// </summary>
        ICoreStorageController StorageController { get; }

        /// <summary>
        /// Provide Session ID of the session which has just logged off.
        /// </summary>
        EventHandler<uint> OnSessionLogoff { get; }

        /// <summary>
        /// Carries the PowerBroadcastStatus received from the service host.
        /// </summary>
        EventHandler<System.ServiceProcess.PowerBroadcastStatus> OnPowerEvent { get; }

        /// <summary>
        /// Monitor display power state has changed.
        /// Event provides current display power state.
        /// </summary>
        EventHandler<MonitorPowerState> OnMonitorPowerEvent { get; }
    }
}
