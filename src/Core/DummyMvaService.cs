/*
 * Stands in for the service core with almost no behaviour: it keeps only the RPC server passed to
 * the constructor, and each handler returns at once with a fixed answer. The controller, manager
 * and feature properties are never assigned here, so they stay null unless a caller sets them.
 * Dispose is the one method that does work, shutting down that RPC server.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;

using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Core.Controllers.DriverControl;
using MiteRia.Core.Controllers.EndpointControl;
using MiteRia.Core.Controllers.StreamAndNotificationsControl;
using MiteRia.Core.Controllers.StorageControl;
using MiteRia.Core.Controllers.StreamControl;
using MiteRia.DataTypes;
using MiteRia.DataTypes.ComInterfaces;
using MiteRia.Core.EndpointManagement;
using MiteRia.Controllers.IoctlControl;
using MiteRia.Feature;
using MiteRia.EndpointTracking;
using MiteRia.Proxy;

namespace MiteRia.Core
{
    public class DummyMvaService : IServiceCore, IDisposable
    {
        public ICoreRegistryController RegistryController { get; set; }
        public ICoreDriverController CoreDriverController { get; set; }
        public ICoreEndpointActionController EndpointActionController { get; set; }
        public ICoreStreamAndNotificationsManager CoreStreamAndNotificationsManager { get; set; }
        public ICoreStorageController StorageController { get; set; }
        public IStreamController StreamController { get; set; }
        public IEndpointActionScheduler EndpointActionScheduler { get; set; }
        public IMMNotificationClient NotificationClient { get; set; }
        public IMMDeviceEnumerator DeviceEnumerator { get; set; }
        public IMicrophoneAccessVerifier MicrophoneAccessVerifier { get; set; }
        public IEndpointDeviceManager EndpointManager { get; set; }
        public IIoctlManager IoctlManager { get; set; }
        public IRpcServer RpcServer { get; set; }
        public List<IFeature> Features { get; set; }

        private bool m_disposed;

        public DummyMvaService(IRpcServer _rpcServer)
        {
            RpcServer = _rpcServer;
        }

        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }

            // The flag is set before the server is shut down, so a repeat call returns at once
            // even if Deinit did not complete.
            m_disposed = true;

            if (null != RpcServer)
            {
                // Deinit runs only for an initialised server, and the reference is cleared only in
                // that case, so a server that was never initialised stays referenced.
                if (RpcServer.IsInitialized)
                {
                    RpcServer.Deinit();
                    RpcServer = null;
                }
            }
        }

        public void HandleMonitorPowerEvent(MonitorPowerState _state)
        {
            return;
        }

        /// <summary>
        /// Reports success for any power status without acting on it.
        /// </summary>
        public bool HandlePowerEvent(PowerBroadcastStatus _powerStatus)
        {
            return true;
        }

        public void HandleSessionLogoff(uint _sid)
        {
            return;
        }

        /// <summary>
        /// Reports false whatever was passed to RegisterFeature, since that method keeps nothing.
        /// </summary>
        public bool IsAnyFeatureInitialized()
        {
            return false;
        }

        public void RegisterFeature(IFeature _feature)
        {
            return;
        }
    }
}
