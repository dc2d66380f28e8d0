/*
 * Builds the WoV service core by assembling its object graph in a fixed order inside the
 * constructor: ioctl access first, then the registry controller, storage and loggers, the control
 * object, session management, endpoint handling, an optional multi-PA setup proxy, and finally the
 * WoV feature registered with the RPC server. The order matters because later objects take earlier
 * ones as constructor arguments; for example, immutable storage needs the registry controller, and
 * the loggers need mutable storage. Dispose tears the graph down roughly in reverse order and is
 * also called from the constructor's catch block, so a partly built core is released before the
 * exception propagates. Monitor power, power and logoff events are forwarded to the endpoint
 * action controller and the session manager.
 */
using MiteRia.Controllers.IoctlControl;
using System;
using System.IO;

namespace MiteRia.Core
{
    using MiteRia.Controllers;
    using MiteRia.Controllers.RegistryControllers;
    using MiteRia.Controllers.StreamAndNotifications;
    using MiteRia.StorageControl;
    using Core.Controllers.EndpointControl;
    using Core.Controllers.RegistryControl;
    using Core.Controllers.StorageControl;
    using DataTypes;
    using DataTypes.ComInterfaces;
    using DataTypes.Exceptions;
    using EndpointManagement;
    using EndpointTracking;
    using Feature;
    using Feature.Wov;
    using Logger;
    using Logger.LoggerSettings;
    using Misc;
    using MultiPa;
    using MultiPa.PersonalAssistant;
    using MultiPa.WovSessions;
    using Proxy;
    using Proxy.ApiVersionSelection;
    using Proxy.ClientProxy;
    using Proxy.MultiPaSetupProxy;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceProcess;

    /// <summary>
    ///     Class representing audio core in MiteRia for WoV.
    /// </summary>
    public class WovServiceCore : IServiceCore
    {
        private const string m_serviceName = "MiteRia";
        /// <summary>
        /// Set at the end of Dispose so a second call, including one after a failed constructor
        /// already disposed, does nothing.
        /// </summary>
        private bool m_disposed = false;
        private EndpointActionController m_endpointActionController = null;
        private IEndpointActionScheduler m_endpointActionScheduler = null;
        private IMMDeviceEnumerator m_mmDeviceEnumerator = null;
        /// <summary>
        /// Constructed with the endpoint action scheduler; Dispose unregisters it from the device
        /// enumerator before dropping the reference.
        /// </summary>
        private IMMNotificationClient m_mmNotificationClient = null;
        private IControl m_control = null;
        private IStreamAndNotificationReader m_streamAndNotificationReader = null;
        private IWovSessionManager m_wovSessionManager = null;
        private IAudioRegistryController m_registryController = null;
        private IStorageProvidersManager m_storageProvidersManager = null;

        /// <summary>
        ///     Gets or sets core registry controller.
        /// </summary>
        public ICoreRegistryController RegistryController { get; set; } = null;

        /// <summary>
        ///     Gets or sets core stream controller.
        /// </summary>
        public Controllers.StreamControl.IStreamController StreamController { get; set; } = null;

        /// <summary>
        ///     Gets or sets core driver controller.
        /// </summary>
        public Controllers.DriverControl.ICoreDriverController CoreDriverController { get; set; } = null;

        /// <summary>
        ///     Gets or sets endpoint action scheduler.
        /// </summary>
        public IEndpointActionScheduler EndpointActionScheduler { get; set; } = null;

        /// <summary>
        ///     Gets or sets COM endpoint notification client.
        /// </summary>
        public IMMNotificationClient NotificationClient { get; set; } = null;

        /// <summary>
        ///     Gets or sets COM device enumerator.
        /// </summary>
        public IMMDeviceEnumerator DeviceEnumerator { get; set; } = null;

        /// <summary>
        ///     Gets or sets core endpoint controller.
        /// </summary>
        public ICoreEndpointActionController EndpointActionController { get; set; } = null;

        /// <summary>
        ///     Gets or sets microphone access verifier.
        /// </summary>
        public IMicrophoneAccessVerifier MicrophoneAccessVerifier { get; set; } = null;

        /// <summary>
        ///     Gets or sets core stream and notification controller.
        /// </summary>
        public Controllers.StreamAndNotificationsControl.ICoreStreamAndNotificationsManager CoreStreamAndNotificationsManager { get; set; } = null;

        /// <summary>
        ///     Gets or sets core storage controller.
        /// </summary>
        public Controllers.StorageControl.ICoreStorageController StorageController { get; set; } = null;

        /// <summary>
        ///     Gets or sets IOCTL manager.
        /// </summary>
        public IIoctlManager IoctlManager { get; set; } = null;

        /// <summary>
        ///     Gets or sets endpoint manager.
        /// </summary>
        public IEndpointDeviceManager EndpointManager { get; set; } = null;

        /// <summary>
        ///     Gets or sets RPC server.
        /// </summary>
        public IRpcServer RpcServer { get; set; } = null;

        /// <summary>
        ///     List of active feature proxies.
        /// </summary>
        public List<IFeature> Features { get; set; } = new List<IFeature>();

        /// <summary>
        ///     Gets or sets api version manager.
        /// </summary>
        public IClientProxyApiVersionSelector ClientProxyApiVersionSelector { get; set; } = null;

        /// <summary>
        ///     Gets or sets proxy for feature multi pa setup.
        /// </summary>
        public IIntelMultiPaSetupProxy IntelMultiPaSetupProxy { get; set; } = null;

        /// <summary>
        /// Stays IntPtr.Zero until the constructor stores the caller's pointer; it is then passed
        /// to the OS-specific registry reader, the mutable storage provider and the state registry
        /// reader.
        /// </summary>
        private IntPtr m_servicePtr = IntPtr.Zero;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WovServiceCore"/> class.
        /// </summary>
        /// <param name="_servicePtr">Pointer to the service.</param>
        /// <param name="_rpcServer">RPC server instance.</param>
        public WovServiceCore(IntPtr _servicePtr, IRpcServer _rpcServer)
        {
            // Every step of construction sits inside this try, so a failure at any point reaches
            // the catch. Dispose null-checks each field, so objects that were never created are
            // skipped.
            try
            {
                m_servicePtr = _servicePtr;
                RpcServer = _rpcServer;

                // The scheduler is created first because the notification client created two lines
                // below takes it as a constructor argument.
                m_endpointActionScheduler = new EndpointActionScheduler();
                m_mmDeviceEnumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();
                m_mmNotificationClient = new MMNotificationClient(m_endpointActionScheduler);

                var ioctlFactory = new IoctlControlFactory();
                IoctlManager = new IoctlManager(ioctlFactory);
                // When Initialize returns false, the exception thrown here is logged by the catch
                // block, which then disposes the partly built core and rethrows; nothing after
                // this line runs.
                if (!IoctlManager.Initialize(true))
                {
                    throw new StartupConditionsNotSatisfiedException("Ioctl communication interfaces not available.");
                }

                // The two version numbers select the registry reader and storage providers and
                // gate the RPC multi-PA proxy further down.
                int majorVer, minorVer;
                OsVersion.GetOsVersion(out majorVer, out minorVer);

                // Instantiate registry controller.
                var intelAudioControl = IoctlManager.GetIoctlControl(IoctlControlType.Oed);
                var registryReaderFactory = new RegistryReaderFactory();
                // The registry controller combines three readers: one chosen by OS version and the
                // service pointer, one reading through the ioctl manager, and a Cortana reader.
                m_registryController = new AudioRegistryController(registryReaderFactory.Create(majorVer, minorVer, m_servicePtr),
                    new IoctlRegistryReaderIsolationNotSoPerfectImpl(IoctlManager),
                    new RegistryReaderCortana());
                // Blocks the constructor for the startup delay read from the registry (cast to int
                // milliseconds). It runs before storage, loggers and the control object are
                // created.
                System.Threading.Thread.Sleep((int)m_registryController.GetStartupDelay());

                // Initialize storage manager.
                var storageProviderFactory = new StorageProvidersFactory(majorVer, minorVer);
                var mutableStorage = storageProviderFactory.CreateMutableStorageProvider(m_servicePtr);
                // The immutable service storage is built with the registry controller, which is
                // why the registry controller has to exist first.
                var immutableStorage = storageProviderFactory.CreateImmutableStorageProvider(ImmutableDirType.Service, m_registryController);
                m_storageProvidersManager = new StorageProvidersManager();
                m_storageProvidersManager.SetMutableStorageProvider(mutableStorage);
                m_storageProvidersManager.AddImmutableStorageProvider(ImmutableDirType.Service, immutableStorage);
                StorageController = new WovStorageController(m_storageProvidersManager);
                // Loggers are set up only after the mutable storage exists, because the file and
                // KPD statistics loggers write through it.
                SetupFileLoggers(mutableStorage);
                RemoveFilesIfPresent(mutableStorage);

                // Initialize control.
                m_control = new Control(m_registryController, IoctlManager);
                // Init returning false does not stop construction; it only changes the log message
                // to a warning, and the core continues to build.
                if (m_control.Init(m_storageProvidersManager, storageProviderFactory))
                {
                    AudioServiceLogger.Instance.LogInfoMessage("MiteRia has been successfully initialized.");
                }
                else
                {
                    AudioServiceLogger.Instance.LogWarningMessage("MiteRia has been initialized, but no WoV compliant device is active.");
                }

                // Get pch type
                var pchType = MiteRia.Misc.PchType.GetPchType(intelAudioControl.GetDevicePath());
                // The PCH type comes from the device path of the Oed ioctl control. It is then
                // passed to the WoV configuration factory.
                AudioServiceLogger.Instance.LogInfoMessage($"Discovered pch type: {pchType}");

                m_streamAndNotificationReader = new StreamAndNotificationReader(m_control);
                var wovConfigrationFactory = new WovConfigurationFactory(m_control, m_storageProvidersManager, pchType);
                // The stream reader and the session manager share the same control instance. The
                // session manager also receives the configuration produced for the discovered PCH
                // type.
                m_wovSessionManager = new WovSessionManager(m_control, m_streamAndNotificationReader, wovConfigrationFactory.Create());

                ClientProxyApiVersionSelector = ClientProxyApiVersionSelectorFactory.Create(m_control, m_wovSessionManager);

                var timeout = m_registryController.GetEndpointMigrationErrorNotificationDelay();
                // The registry-provided delay sets how long this policy waits before it reports an
                // endpoint migration error through the session manager.
                var reportEndpointMigrationErrorAfterTimoutPolicy = new ReportEndpointMigrationErrorAfterTimoutPolicy(m_wovSessionManager, timeout);
                m_endpointActionController = new EndpointActionController(
                    m_control,
                    m_streamAndNotificationReader,
                    m_wovSessionManager,
                    m_control.GetDriverController(),
                    m_endpointActionScheduler,
                    m_mmNotificationClient,
                    m_mmDeviceEnumerator,
                    reportEndpointMigrationErrorAfterTimoutPolicy,
                    new EndpointMigrationStateMachine());

                // Passes the controller's ResetStreamAction to the control object as a callback.
                // This has to follow the controller's construction, since the method belongs to
                // that instance.
                m_control.SetStreamActionResetMethod(m_endpointActionController.ResetStreamAction);

                // Each version part is checked on its own, and the log shows minorVer as the third
                // version part. For example, 10.X.17134.X passes, but 10.X.17133.X fails. If the
                // check fails, IntelMultiPaSetupProxy stays null and is passed as null to the
                // WovFeature below.
                if (m_registryController.GetUseRpc() && majorVer >= 10 && minorVer >= 17134)
                {
                    IntelMultiPaSetupProxy = MultiPaSetupProxyFactory.Create(m_control, m_wovSessionManager);
                }
                else
                {
                    AudioServiceLogger.Instance.LogInfoMessage("RPC blocked due to unsatisfied condition: " +
                        $"useRpc reg key - {m_registryController.GetUseRpc()}, " +
                        $"min os version is 10.X.17134.X, actual - {majorVer}.X.{minorVer}.X");
                }

                // This is a second registry controller, separate from m_registryController. It
                // reads state through the service pointer and reads through ioctl using the Oed
                // device path.
                RegistryController = new CoreRegistryController(new StateRegistryReaderIsolation(m_servicePtr), new IoctlRegistryReaderIsolation(intelAudioControl.GetDevicePath()));
                EndpointManager = new EndpointDeviceManager();
                // Registered last so the feature receives the finished API version selector and
                // the multi-PA proxy, which may be null. RegisterFeature also hands the feature to
                // RpcServer as a proxy.
                RegisterFeature(new WovFeature(ClientProxyApiVersionSelector, IntelMultiPaSetupProxy));
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Exception during WovServiceCore creation: {e}");
                // Releases whatever was created before the failure, then rethrows so the caller
                // sees the construction error.
                Dispose();
                throw e;
            }
        }

        #region PublicMethods

        /// <summary>
        ///     Releases resources used by WovServiceCore instance.
        ///
        ///     Call dispose when call to the object is no longer needed. Ensures the deinitialized state of underlying objects.
        /// </summary>
        public void Dispose()
        {
            if (!m_disposed)
            {
                // deinitialize proxy, so no more calls will come in
                if (RpcServer != null && RpcServer.IsInitialized)
                {
                    RpcServer.Deinit();
                }

                if (m_mmNotificationClient != null)
                {
                    // Unregistering before the client reference is cleared stops the enumerator
                    // from calling back into a client that is being torn down.
                    m_mmDeviceEnumerator?.UnregisterEndpointNotificationCallback(m_mmNotificationClient);
                }

                m_mmNotificationClient = null;
                if (m_endpointActionController != null)
                {
                    // The endpoint action controller is disposed before the scheduler, session
                    // manager, stream reader and control it was built from.
                    m_endpointActionController.Dispose();
                    m_endpointActionController = null;
                }

                m_endpointActionScheduler?.Dispose();
                m_endpointActionScheduler = null;

                // The session manager and the stream reader are disposed before the control
                // object, which both of them were constructed with.
                m_wovSessionManager?.Dispose();
                m_streamAndNotificationReader?.Dispose();
                m_control?.Dispose();

                m_disposed = true;
            }
        }

        /// <summary>
        ///     Handles monitor power event and starts method to mitigate latency change.
        /// </summary>
        /// <param name="_state">Receiver monitor state.</param>
        public void HandleMonitorPowerEvent(MonitorPowerState _state)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Received monitor power event: {_state}.");
            // Off starts MigrateHpalToLpal and On reverts it. Any other state is only logged. The
            // null-conditional calls turn the event into a no-op if the controller is absent.
            if (_state == MonitorPowerState.Off)
            {
                m_endpointActionController?.MigrateHpalToLpal();
            }
            else if (_state == MonitorPowerState.On)
            {
                m_endpointActionController?.RevertHpal2LpalMigration();
            }
        }

        ///<summary>
        /// Handles power events.
        ///</summary>
        /// <param name="_powerStatus">Receiver power status.</param>
        /// <returns>True</returns>
        public bool HandlePowerEvent(PowerBroadcastStatus _powerStatus)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Handling power event: {_powerStatus}.");
            // The result is always true whatever the status. The event is only logged here.
            return true;
        }

        /// <summary>
        ///     Handles an event sent by Windows OS when a session belonging to the given user ends.
        /// </summary>
        /// <param name="_sid">Session id.</param>
        public void HandleSessionLogoff(uint _sid)
        {
            // Removes the user's sessions first. The following line then builds a fresh setup
            // proxy implementation over the same session manager to unsubscribe the HwkwsAssistant
            // id.
            m_wovSessionManager?.RemoveSessionsOwnedByTheUser(_sid);
            new IntelMultiPaSetupProxyImplementation(m_wovSessionManager).AssistantUnsubscribe(HwkwsAssistant.Id);
        }

        /// <summary>
        ///     Registers feature to receive RPC queries to its proxy.
        /// </summary>
        /// <param name="_feature">Feature to register.</param>
        public void RegisterFeature(IFeature _feature)
        {
            // Features are unique by Name. A second feature with an existing name is silently
            // ignored and never reaches RpcServer. RpcServer must already be set, because it is
            // dereferenced without a null check.
            if (!Features.Any(x => x.Name == _feature.Name))
            {
                Features.Add(_feature);
                RpcServer.SetProxy(_feature);
                AudioServiceLogger.Instance.LogInfoMessage("ServiceCore registered feature: " + _feature.Name);
            }
        }

        /// <summary>
        ///     Returns information whether any of the features has been initialized.
        /// </summary>
        /// <returns>True if one of the features has been initialized.</returns>
        public bool IsAnyFeatureInitialized()
        {
            // Returns false when the Features list is empty.
            return Features.Any(feature => feature.IsInitialized);
        }

        #endregion PublicMethods

        #region LocalMethods

        private void SetupFileLoggers(MutableStorageProvider _storageProvider)
        {
            // The file logger is subscribed only when the registry enables logging to file. Level
            // and component mask are applied either way.
            if (m_registryController.GetLoggingToFileEnabled())
            {
                AudioServiceLogger.Instance.SubscribeProvider(new FileLogger(_storageProvider));
            }

            int logLevel = m_registryController.GetServiceLogLevel();
            ServiceLogComponentsMask mask = m_registryController.GetServiceLogComponentsMask();
            AudioServiceLogger.Instance.SetConfiguration(LoggerSettingsFactory.CreateLoggerSetting(logLevel, mask));

            if (m_registryController.GetKpdStatisticsEnable())
            {
                AudioServiceLogger.Instance.SubscribeProvider(new KpdStatisticsLogger(_storageProvider));
            }
        }

        private void RemoveFilesIfPresent(MutableStorageProvider _mutableStorageDir)
        {
            // These names are resolved against the mutable storage directory, not the working
            // directory.
            List<string> filesToRemove = new List<string>()
            {
                "IntelWovSdk.dll",
                "MultiChannelWoV.dll",
                "MultichannelWoVCfg.dll",
            };

            foreach (var file in filesToRemove)
            {
                string fileFullPath = _mutableStorageDir.GetFileFullPath(file);
                try
                {
                    // A file that does not exist is skipped with no log entry.
                    if (File.Exists(fileFullPath))
                    {
                        File.Delete(fileFullPath);
                    }
                }
                catch (IOException)
                {
                    // An IOException, for example a file in use, falls back to renaming. For
                    // example, MultiChannelWoV.dll becomes old_MultiChannelWoV.dll in the same
                    // directory.
                    AudioServiceLogger.Instance.LogWarningMessage($"Could not remove {file} - the file is in use. File will be renamed.");
                    // If the rename also fails, the failure is logged and the loop moves on.
                    try
                    {
                        // File.Move throws if the old_ target already exists. That exception is
                        // caught below and logged, and the loop continues.
                        File.Move(fileFullPath, _mutableStorageDir.GetFileFullPath("old_" + file));
                    }
                    catch (Exception e)
                    {
                        AudioServiceLogger.Instance.LogWarningMessage($"Could not rename {file}. Exception msg: {e}");
                    }
                }
                catch (Exception e)
                {
                    // Any other failure, such as denied access, is logged only. No rename is
                    // attempted, and the loop moves on to the next file.
                    AudioServiceLogger.Instance.LogWarningMessage($"Could not remove {file}. Exception msg: {e}");
                }
            }
        }

        /// <summary>
        /// Adapts the storage providers manager to ICoreStorageController. Each property read asks
        /// the manager again instead of caching a provider, and ImmutableStorage always returns the
        /// Service directory provider.
        /// </summary>
        private class WovStorageController : ICoreStorageController
        {
            private IStorageProvidersManager m_storege;

            public WovStorageController(IStorageProvidersManager _storage)
            {
                m_storege = _storage;
            }

            public MutableStorageProvider MutableStorage => m_storege.GetMutableStorageProvider();

            public ImmutableStorageProvider ImmutableStorage => m_storege.GetImmutableStorageProvider(ImmutableDirType.Service);
        }

        #endregion LocalMethods
    }
}
