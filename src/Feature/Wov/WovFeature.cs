/*
 * Builds and tears down the wake-on-voice stack around one shared control instance. Initialize
 * does nothing if it has already run. Otherwise it picks registry readers by OS version, sets up
 * storage, creates the control, and derives from it the session manager, configuration, API
 * version selector, endpoint action controller and both proxies. IsInitialized is set only at the
 * very end. Uninitialize releases the endpoint controller, then the session manager, then the
 * control. GetFunctionDelegate maps core events to handlers that act through the session manager
 * and the endpoint controller.
 */
namespace MiteRia.Feature.Wov
{
    using System;
    using MiteRia.ControlModuleWrapper.Ioctl;
    using MiteRia.ControlModuleWrapper.WovControl;
    using MiteRia.Controllers;
    using MiteRia.Controllers.IoctlControl;
    using MiteRia.Controllers.RegistryControllers;
    using MiteRia.Core.Controllers.StorageControl;
    using MiteRia.Core.DataTypes;
    using MiteRia.DataTypes;
    using MiteRia.EndpointTracking;
    using MiteRia.Logger;
    using MiteRia.Misc;
    using MiteRia.MultiPa;
    using MiteRia.MultiPa.WovSessions;
    using MiteRia.Proxy.ApiVersionSelection;
    using MiteRia.Proxy.ClientProxy;
    using MiteRia.Proxy.MultiPaSetupProxy;
    using MiteRia.StorageControl;
    using IIntelClientProxy = MiteRia.Proxy.ClientProxy.IIntelClientProxy;

    /// <summary>
    /// The wake-on-voice feature: Initialize assembles the WoV stack (control, session manager,
    /// configuration, endpoint action controller) and the two proxies clients reach through RPC,
    /// the multi-assistant setup proxy and the client (stream) proxy.
    /// </summary>
    public class WovFeature : IWovFeature, IDisposable
    {
        /// <summary>
        /// The dependencies passed to the constructor are kept until Initialize uses them.
        /// </summary>
        private readonly IIoctlManager m_ioctlManager;
        private readonly ICoreStorageController m_storageController;
        private readonly IEndpointActionScheduler m_endpointActionScheduler;
        /// <summary>
        /// The control, session manager and endpoint controller are built by Initialize and nulled
        /// by Uninitialize, so a later Initialize builds fresh ones.
        /// </summary>
        private Control m_control;
        private IWovSessionManager m_wovSessionManager;
        private EndpointActionController m_endpointActionController;
        private bool m_disposed;

        public WovFeature(IIoctlManager _ioctlManager, ICoreStorageController _storageController, IEndpointActionScheduler _endpointActionScheduler)
        {
            m_ioctlManager = _ioctlManager;
            m_storageController = _storageController;
            m_endpointActionScheduler = _endpointActionScheduler;
        }

        public string Name => GetType().Name;

        /// <summary>
        /// This becomes true only after every step of Initialize has run, so an exception partway
        /// through leaves it false and lets a retry start over.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public IIntelMultiPaSetupProxy MultiPaSetupProxy { get; private set; }

        public IIntelClientProxy IntelClientProxy { get; private set; }

        public IClientProxyApiVersionSelector ClientProxyApiVersionSelector { get; private set; }

        public IWovSessionManager WovSessionManager => m_wovSessionManager;

        public EndpointActionController EndpointActionController => m_endpointActionController;

        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            int majorVer, minorVer;
            // The OS version selects which registry reader the factory creates.
            OsVersion.GetOsVersion(out majorVer, out minorVer);

            // The Oed IOCTL control feeds both the WoV control wrapper and the PCH type lookup
            // below.
            var intelAudioControl = m_ioctlManager.GetIoctlControl(IoctlControlType.Oed);
            // The registry controller combines three readers and later supplies the delay for the
            // migration error policy.
            var registryController = new AudioRegistryController(new RegistryReaderFactory().Create(majorVer, minorVer, IntPtr.Zero),
                new IoctlRegistryReaderIsolationNotSoPerfectImpl(m_ioctlManager),
                new RegistryReaderCortana());

            // The storage providers combine the mutable storage with the service's immutable
            // directory; they are used only by WovConfigurationFactory.
            var storageProvidersManager = new StorageProvidersManager();
            storageProvidersManager.SetMutableStorageProvider(m_storageController.MutableStorage);
            storageProvidersManager.AddImmutableStorageProvider(ImmutableDirType.Service, m_storageController.ImmutableStorage);

            // Control is a singleton: CreateInstance builds it and Instance reads it back.
            Control.CreateInstance(new IntelWovControl(intelAudioControl), registryController);
            m_control = Control.Instance;
            // Init returning false is not fatal; the stack is still built, only without an active
            // WoV device.
            if (m_control.Init())
            {
                AudioServiceLogger.Instance.LogInfoMessage("MiteRia has been successfully initialized.");
            }
            else
            {
                AudioServiceLogger.Instance.LogWarningMessage("MiteRia has been initialized, but no WoV compliant device is active.");
            }

            // The PCH type is only logged.
            var pchType = PchType.GetPchType(intelAudioControl.GetDevicePath());
            AudioServiceLogger.Instance.LogInfoMessage($"Discovered pch type: {pchType}");

            m_wovSessionManager = m_control.GetWovSessionManager();
            // The configuration is built from the control and storage, then pushed back into the
            // control.
            m_control.UpdateWovConfiguration(new WovConfigurationFactory(m_control, storageProvidersManager).Create());

            ClientProxyApiVersionSelector = ClientProxyApiVersionSelectorFactory.Create(m_control, m_wovSessionManager);

            var reportEndpointMigrationErrorAfterTimoutPolicy = new ReprotEndpointMigrationErrorAfterTimoutPolicy(m_wovSessionManager,
                registryController.GetEndpointMigrationErrorNotificationDelay());
            // The endpoint controller receives a new migration state machine, so each Initialize
            // starts at the initial migration state.
            m_endpointActionController = new EndpointActionController(
                m_control,
                m_wovSessionManager.GetStreamAndNotificationReader(),
                m_wovSessionManager,
                m_control.GetDriverController(),
                m_endpointActionScheduler,
                reportEndpointMigrationErrorAfterTimoutPolicy,
                new EndpointMigrationStateMachine());
            // This must follow the endpoint controller's construction, because the control keeps a
            // delegate to that controller's ResetStreamAction.
            m_control.SetStreamActionResetMethod(m_endpointActionController.ResetStreamAction);

            MultiPaSetupProxy = MultiPaSetupProxyFactory.Create(m_control, m_wovSessionManager);
            IntelClientProxy = new IntelClientProxy(ClientProxyApiVersionSelector);
            IsInitialized = true;
            AudioServiceLogger.Instance.LogInfoMessage($"{Name} initialized, WoV mode: {m_control.GetWovMode()}.");
        }

        public void Uninitialize()
        {
            if (!IsInitialized)
            {
                return;
            }

            // The controller goes first because it was built on the session manager and the
            // control.
            m_endpointActionController?.Dispose();
            m_endpointActionController = null;
            // Sessions go before the control they stream through.
            m_wovSessionManager?.Dispose();
            m_wovSessionManager = null;
            m_control?.Dispose();
            m_control = null;
            IsInitialized = false;
        }

        /// <summary>
        /// The WoV stack follows endpoint changes itself, through its endpoint action controller.
        /// On session logoff the user's sessions go and the HWKWS assistant is unsubscribed; monitor
        /// off migrates the HPAL stream to LPAL, monitor on reverts it.
        /// </summary>
        public Action<object> GetFunctionDelegate(CoreEventType _eventType)
        {
            switch (_eventType)
            {
                case CoreEventType.SessionLogoff:
                    // The argument is unboxed as uint, so it must be a boxed uint or the cast
                    // throws InvalidCastException.
                    return _sid =>
                    {
                        m_wovSessionManager?.RemoveSessionsOwnedByTheUser((uint)_sid);
                        // Each logoff creates a new setup proxy implementation over the current
                        // session manager, just to unsubscribe the HWKWS assistant.
                        new IntelMultiPaSetupProxyImplementation(m_wovSessionManager).AssistantUnsubscribe(PersonalAssistant.HwkwsAssistant.Id);
                    };
                case CoreEventType.MonitorPowerEvent:
                    return _state =>
                    {
                        // Only Off and On are handled; any other power state does nothing.
                        if ((MonitorPowerState)_state == MonitorPowerState.Off)
                        {
                            m_endpointActionController?.MigrateHpalToLpal();
                        }
                        else if ((MonitorPowerState)_state == MonitorPowerState.On)
                        {
                            m_endpointActionController?.RevertHpal2LpalMigration();
                        }
                    };
                default:
                    // A null delegate means the feature has no handler for this event type.
                    return null;
            }
        }

        public void Dispose()
        {
            // The flag keeps repeated Dispose calls from running Uninitialize again.
            if (!m_disposed)
            {
                Uninitialize();
                m_disposed = true;
            }
        }
    }
}
