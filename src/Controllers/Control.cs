/*
 * Runs wake-on-voice as a singleton. The constructor builds the driver wrapper, registry access,
 * configuration composers, stream configurators and statistics readers. Init retries driver
 * initialization and, on success, creates the stream-and-notification reader, hands it to the
 * session manager and runs BeginWovConfiguration. If no capable device is found, a background
 * watcher thread waits for a device event or an exit signal and then does the restart and
 * configuration itself. Stream creation and teardown serialize driver calls on one static lock and
 * run the configurators in list order around each phase. A file watcher on the startup script
 * revokes its trust, which decides whether the reader may call the script on wake-up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Threading;
using MiteRia.ControlModuleWrapper;
using MiteRia.ControlModuleWrapper.MultiChannelWovConfig;
using MiteRia.ControlModuleWrapper.WovControl;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.Controllers.StreamConfigurators;
using MiteRia.DataTypes;
using MiteRia.EndpointTracking;
using MiteRia.Logger;
using MiteRia.Misc;
using MiteRia.MultiPa;
using MiteRia.MultiPa.Strategies;
using MiteRia.MultiPa.WovSessions;
using MiteRia.Proxy;
using System.ServiceProcess;
using MiteRia.IntelWovSdk;
using MiteRia.StatisticsReaders;
using MiteRia.ConfigurationComposers;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.ControlModuleWrapper.Core;
using MiteRia.Proxy.MultiPaSetupProxy;
using MiteRia.Controllers.StreamAndNotifications;

namespace MiteRia.Controllers
{
    public class Control : IControl, IDisposable
    {
        /// <summary>
        /// Set from outside to make the device watcher thread act as it does for a driver device
        /// event. It is auto-reset, so each Set releases one wait.
        /// </summary>
        internal AutoResetEvent DeviceAddedEvent { get; set; } = new AutoResetEvent(false);
        /// <summary>
        /// Init sets this when driver initialization succeeds after the watcher has started, and
        /// Dispose sets it too. The watcher leaves its loop when it wakes on this event.
        /// </summary>
        private readonly AutoResetEvent m_deviceAddedWatcherExitEvent = new AutoResetEvent(false);
        IStreamAndNotificationReader m_streamAndNotificationReader = null;
        /// <summary>
        /// Wait set for the watcher thread. DeviceWatcherThread fills it at the three index
        /// constants below, and its size comes from m_awaitedHandlesCount.
        /// </summary>
        WaitHandle[] m_awaitedEvents = new WaitHandle[m_awaitedHandlesCount];
        /// <summary>
        /// Static, so one watcher thread reference is shared. Init clears it once driver
        /// communication is active, and DisableWOVfeature starts a new thread only when none is
        /// alive.
        /// </summary>
        static Thread m_deviceAddedWatcher = null;
        /// <summary>
        /// Serializes driver calls, the configuration pass and status queries across threads.
        /// </summary>
        static object m_syncCalls = new object();
        /// <summary>
        /// Guards the trust flag together with the reader's CallScriptOnWup, so a check and the
        /// write that follows it happen as one step.
        /// </summary>
        static object m_syncScriptTrust = new object();
        /// <summary>
        /// Guards the driver API-mode get and set calls.
        /// </summary>
        static object m_syncWoVAPIMode = new object();
        bool m_isFarfieldSupported;
        /// <summary>
        /// Set only through Set24bitSupport and false until then, so GetKsStatus reports 16-bit
        /// until both this flag and the registry allow 24-bit.
        /// </summary>
        bool m_is24bitSupported;
        
        readonly IWovSessionManager m_wovSessionManager;
        /// <summary>
        /// Positions in m_awaitedEvents. WaitHandle.WaitAny returns the lowest signalled index, so
        /// the exit event at 0 wins when it is set at the same time as a device event.
        /// </summary>
        private const int m_deviceAddedWatcherExitEventInd = 0;
        private const int m_deviceAddedEventInd = 1;
        private const int m_deviceAddedManagedEventInd = 2;
        private const int m_awaitedHandlesCount = 3;
        /// <summary>
        /// Volatile because the watcher thread writes it while Init and Dispose read it from other
        /// threads.
        /// </summary>
        private volatile bool m_isDeviceAddedWatcherRunning = false;

        IIntelIOCTLControl m_ioctlControl = null;
        IIntelWovControl m_control = null;
        IPpDllController m_ppDllController = null;
        IMultiPpDllController m_multiPpDllController = null;
        IFarfieldClient m_farfieldClient = null;
        IMultiChannelWovConfigSerializer m_multichannelCfgSerializer = null;        
        IWovConfiguration m_wovConfiguration = null;
        IAudioRegistryController m_registryController = null;
        
        List<IStreamConfigurator> m_streamConfigurators;
        List<IStatisticsReader> m_statisticsReaders;
        IIntelWovSdkControl m_wovSdkControl;

        ModelsControl m_modelsControl;

        IMicrophoneAccessVerifier m_micAccessVerifier = null;

        FileSystemWatcher m_scriptSecurityWatcher = null;
        /// <summary>
        /// Refreshed from the driver on every BeginWovConfiguration.
        /// SubscribeHwkwsAssistantsIfRequired reads it.
        /// </summary>
        Calrino_WOV_API_Mode m_wovApiMode = Calrino_WOV_API_Mode.Calrino_WOV_API_Mode_Windows_VAD;
        /// <summary>
        /// Written directly by Init and through IsScriptTrusted elsewhere. BeginWovConfiguration
        /// reads it under m_syncScriptTrust.
        /// </summary>
        private volatile bool m_isScriptTrusted = false;
        /// <summary>
        /// Changes to the script's name, its directory name, attributes, last write time or
        /// security all raise watcher events.
        /// </summary>
        private const NotifyFilters FilterFileChanges = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.LastWrite | NotifyFilters.Security;

        /// <summary>
        /// Callback stored by SetStreamActionResetMethod and invoked by ResetStreamAction. While it
        /// is null, a reset does nothing.
        /// </summary>
        Action m_resetSteamActionMethod = null;

        bool m_disposed;

        public WovStartupConfiguration WovStartupData { get; private set; }
        /// <summary>
        /// True from the start of CreateKsStream until StopKsStream runs or a stream creation
        /// fails.
        /// </summary>
        public bool IsWovArmed { get; private set; }


        /// <summary>
        /// Singleton slot. It is volatile so that the unlocked return in the Instance getter sees
        /// the value written under m_syncObj.
        /// </summary>
        private static volatile Control m_instance;
        static object m_syncObj = new object();
        /// <summary>
        /// Cleared by Dispose, so IsCreated reads false after disposal even though Instance would
        /// build a new object.
        /// </summary>
        static bool m_isCreated = false;

        /// <summary>
        /// Builds the singleton from the given driver wrapper and registry controller. It has no
        /// effect if an instance already exists, including a default one made earlier by Instance,
        /// so it must run before the first Instance read to take effect.
        /// </summary>
        public static void CreateInstance(IIntelWovControl controllWrapper, IAudioRegistryController registryController)
        {
            lock (m_syncObj)
            {
                if (m_instance == null)
                {
                    m_instance = new Control(controllWrapper, registryController);
                    m_isCreated = true;
                }
            }
        }

        /// <summary>
        /// Lazily builds a default instance, with a dummy IOCTL control and default registry
        /// readers, when neither CreateInstance nor an earlier read has made one.
        /// </summary>
        public static Control Instance
        {
            get
            {
                lock (m_syncObj)
                {
                    if (m_instance == null)
                    {
                        m_instance = new Control();
                        m_isCreated = true;
                    }
                }

                return m_instance;
            }
        }

        public static bool IsCreated
        {
            get
            {
                return m_isCreated;
            }
            protected set
            {
            }
        }

        /// <summary>
        /// Order matters here: m_control and m_ioctlControl are set first because
        /// CheckFarfieldSupport, GetMaxWupConfigSize and GetWovAPIMode all call into them. With no
        /// wrapper, a new registry controller is built and _registryController is ignored.
        /// </summary>
        Control(IIntelWovControl _controllWrapper = null, IAudioRegistryController _registryController = null, IWovConfiguration _wovConfiguration = null, IIntelWovSdkControl _wovSdkControl = null, IMicrophoneAccessVerifier _micAccessVerifier = null)
        {
            if (_controllWrapper == null)
            {
                m_ioctlControl = new DummyIOCTLControl(IoctlControlType.Oed);

                m_registryController = new AudioRegistryController(new RegistryReaderLegacy(), new RegistryReaderLegacy(), new RegistryReaderCortana());
                m_control = new IntelWovControl(m_ioctlControl);
            }
            else
            {
                m_registryController = _registryController;
                m_control = _controllWrapper;
                // The IOCTL object is taken from the wrapper, so configurators and statistics
                // readers use the same driver channel as the wrapper.
                m_ioctlControl = m_control.GetIoctlControl();
            }

            CheckFarfieldSupport();

            m_wovSdkControl = _wovSdkControl ?? new IntelWovSdkControl();

            m_micAccessVerifier = _micAccessVerifier ?? new MicrophoneAccessVerifier();
            // Each DSP package creator is bounded by the largest config size the driver reports
            // for its stage. A failed query gives 0.
            var ultraLowPowerPackageCreator = new DspPackageCreator(m_wovSdkControl, GetMaxWupConfigSize(ConfigurationStage.UltraLowPower));
            var lowPowerPackageCreator = new DspPackageCreator(m_wovSdkControl, GetMaxWupConfigSize(ConfigurationStage.LowPower));

            var configurationComposers = new Dictionary<ConfigurationStage, IWovConfigurationObjectComposer>
            {
                { ConfigurationStage.UltraLowPower, new UlpConfigurationComposer(ultraLowPowerPackageCreator, m_registryController)},
                { ConfigurationStage.LowPower, new LowPowerConfigurationComposer(lowPowerPackageCreator, m_registryController)},
                {ConfigurationStage.HighPower, new HighPowerConfigurationComposer() }
            };
            // Lists only the low-power and high-power stages, although a composer is also
            // registered for ultra-low-power.
            var supportedWovStages = new List<ConfigurationStage>
            {
                ConfigurationStage.LowPower,
                ConfigurationStage.HighPower
            };

            // Any API mode other than Windows VAD enforces the multi-assistant strategy, and
            // Windows VAD allows a single assistant. The mode is read once here, so a later mode
            // change does not rebuild this strategy.
            PaSubscribeStrategy paSubscribeStrategy;

            if (GetWovAPIMode() != Calrino_WOV_API_Mode.Calrino_WOV_API_Mode_Windows_VAD)
            {
                paSubscribeStrategy = new EnforceMultiPaStrategy();
            }
            else
            {
                paSubscribeStrategy = new AllowSinglePaStrategy();
            }

            // An injected configuration replaces the default one. For the default, the models path
            // is read from the registry at this point.
            m_wovConfiguration = _wovConfiguration ??
            new WovConfiguration(
                new WovModelsController(m_registryController.GetWovModelsPath()),
                paSubscribeStrategy,
                new AllowSinglePaStrategy(),
                supportedWovStages,
                configurationComposers);

            m_ppDllController = new PpDllController(m_control, m_registryController);
            m_multiPpDllController = new MultiPpDllController();
            m_wovSessionManager = new WovSessionManager();
            m_modelsControl = new ModelsControl();
            WovStartupData = new WovStartupConfiguration();
            m_farfieldClient = new FarfieldClient();
            m_multichannelCfgSerializer = new MultiChannelWovConfigSerializer();
            // Run in this list order for every phase. Configurators that take GetWovConfiguration
            // receive a delegate, not a value, so a configuration swapped in by
            // UpdateWovConfiguration is used on their next run.
            m_streamConfigurators = new List<IStreamConfigurator>
            {
                new OnsetBufferSizeConfigurator(m_registryController, m_ioctlControl),
                new KpdStatisticsConfigurator(m_registryController, m_ioctlControl),
                new HpalClientConfigurator(m_control, m_registryController),
                new PpDllClientConfigurator(m_control, m_wovSessionManager),
                new BasicMicSelectorConfigurator(m_registryController, m_ioctlControl),
                new AdvancedMicSelectorConfigurator(m_registryController, m_ioctlControl),
                new UlpWupConfigurator(GetWovConfiguration, m_registryController, m_ioctlControl),
                new LpalWupConfigurator(GetWovConfiguration, m_registryController, m_ioctlControl),
                new WovSecondStageConfigurator(GetWovConfiguration, this, m_ioctlControl, m_registryController, m_ppDllController),
                new WovUmdfDllConfigurator(GetWovConfiguration, this, m_registryController, m_farfieldClient, m_ppDllController),
                new WovRefSecondStageConfigurator(this, m_ioctlControl, m_registryController),
                new WovRefUmdfDllConfigurator(this, m_farfieldClient, m_registryController)
            };
            m_statisticsReaders = new List<IStatisticsReader>
            {
                new KpdStatisticsReader(m_ioctlControl, m_registryController)
            };
            IsWovArmed = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Signals the device watcher to exit, then polls up to 200 times at 5 ms, waiting at most
        /// about one second for the thread to clear its running flag before the exit event is
        /// closed. The singleton slot and the script watcher are released only when disposing.
        /// Master enable is switched off and the owned helpers are disposed on both paths.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (m_deviceAddedWatcher != null && m_isDeviceAddedWatcherRunning)
                {
                    m_deviceAddedWatcherExitEvent.Set();

                    for(int i = 200; m_isDeviceAddedWatcherRunning && i > 0; --i)
                    {
                        Thread.Sleep(5);
                    }
                }
                m_deviceAddedWatcherExitEvent.Close();
                if (_disposing)
                {
                    if (m_scriptSecurityWatcher != null)
                    {
                        m_scriptSecurityWatcher.Dispose();
                        m_scriptSecurityWatcher = null;
                    }
                    if (m_instance != null)
                    {
                        m_instance = null;
                    }
                }

                m_streamAndNotificationReader?.Dispose();

                if (m_control != null)
                {
                    // Turns WoV master enable off in the driver before the wrapper reference is
                    // dropped.
                    m_control.SetWovMasterEnable(false, false);
                    m_control = null;
                }

                if (m_modelsControl != null)
                {
                    m_modelsControl.Dispose();
                    m_modelsControl = null;
                }

                m_multiPpDllController?.Dispose();
                m_multiPpDllController = null;

                m_farfieldClient?.Dispose();
                m_farfieldClient = null;

                m_multichannelCfgSerializer?.Dispose();
                m_multichannelCfgSerializer = null;

                m_micAccessVerifier?.Dispose();
                m_micAccessVerifier = null;

                m_isCreated = false;

                m_disposed = true;
            }
        }

        /// <summary>
        /// Returns true only when driver communication became active and configuration was started.
        /// False means a watcher thread now waits for a device. Throws ApplicationException when
        /// the registry settings are invalid or cannot be read.
        /// </summary>
        public bool Init()
        {
            // A failure to enlarge the working set is only logged, and startup continues.
            if(!MultiplyProcessWorkingSetSize(m_registryController.GetProcessMemoryMultiplier()))
            {
                Logger.AudioServiceLogger.Instance.LogWarningMessage("Failed to increase process working set", Logger.ServiceLogComponentsMask.AudioService);
            }

            m_isDeviceAddedWatcherRunning = false;

            IntelWovSetupConfiguration intelWovSetupData = default(IntelWovSetupConfiguration);
            CalrinoAudioTypes.eWoVSetupErrorCodes error = m_registryController.GetRegistryOptions(ref intelWovSetupData);
            if (error == CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_INVALID_VALUE)
            {
                throw new ApplicationException("Failed to initialize the settings storage.");
            }

            if (error == CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER)
            {
                throw new ApplicationException("Failed to retrieve settings from the storage.");
            }
            m_modelsControl.SetModelsPath(intelWovSetupData.userModelsPath);
            // When a path is configured and no file exists yet, creates an empty reserved-object
            // file. A null path skips this step.
            if (intelWovSetupData.intelDataReservedObjPath != null && !File.Exists(intelWovSetupData.intelDataReservedObjPath))
            {
                File.Create(intelWovSetupData.intelDataReservedObjPath).Close();
            }
            // Trust starts true so the first BeginWovConfiguration honours useInitialStartupCmd.
            // InitializeSecurity then watches the script so trust can be revoked.
            m_isScriptTrusted = true;
            m_multiPpDllController.LoadPpDlls();
            m_farfieldClient.LoadFfDll(m_registryController.GetVerificationDllPath());

            IsKsControlActive = false;

            // Tries up to 40 times with a 250 ms pause after each failure, about 10 seconds in
            // all. An exception ends the attempts at once and counts as inactive.
            try
            {
                uint cnt = 0;
                while (!IsKsControlActive && cnt++ < 40)
                {
                    if (!InitializeKsControl())
                    {
                        AudioServiceLogger.Instance.LogWarningMessage("No audio endpoint supports Intel(R) Wake on Voice.", ServiceLogComponentsMask.AudioService);
                        Thread.Sleep(250);
                    }
                    else
                    {
                        IsKsControlActive = true;
                    }
                }

            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogWarningMessage("An error has occurred while initializing driver communication!\nNotifications won't be send.\n " + e.Message, ServiceLogComponentsMask.AudioService);
                IsKsControlActive = false;
            }

            // Without a working driver, the rest of the setup is handed to DeviceWatcherThread,
            // which runs it when a device event arrives.
            if (!IsKsControlActive)
            {
                Logger.AudioServiceLogger.Instance.LogInfoMessage("Now awaiting for WOV compliant device enable.", Logger.ServiceLogComponentsMask.AudioService);

                m_deviceAddedWatcher = new Thread(DeviceWatcherThread);
                m_deviceAddedWatcher.Name = "DeviceAddedWatcherThread";
                m_deviceAddedWatcher.Start();

                return false;
            }

            // The driver is active now, so any watcher still running is told to exit and the
            // static reference is dropped.
            if (m_isDeviceAddedWatcherRunning)
            {
                m_deviceAddedWatcherExitEvent.Set();
            }

            m_deviceAddedWatcher = null;

            // Reuses an existing reader, so a second Init does not create another reader thread.
            m_streamAndNotificationReader = m_streamAndNotificationReader ?? new StreamAndNotificationReader(this);
            m_streamAndNotificationReader.CallScriptOnWup = intelWovSetupData.useInitialStartupCmd;

            InitializeSecurity();

            // The reader (its thread starts when it is created above) is handed to the session
            // manager, which streams through it.
            m_wovSessionManager.Initialize(this, m_streamAndNotificationReader);
            
            // Must follow reader creation, since it writes CallScriptOnWup and toggles
            // notifications on that reader.
            BeginWovConfiguration(intelWovSetupData.wovMasterEnable, intelWovSetupData.useInitialStartupCmd);

            return true;
        }

        /// <summary>
        /// Replaces the configuration the configurators see through GetWovConfiguration. The
        /// session manager then drops sessions of assistants no longer subscribed.
        /// </summary>
        public void UpdateWovConfiguration(IWovConfiguration _config)
        {
            m_wovConfiguration = _config;
            m_wovSessionManager.RemoveUnsubcribedSessions();
        }

        /// <summary>
        /// Starts the script file watcher only when the reader will call the script on wake-up.
        /// Otherwise no watcher exists and file changes do not affect trust.
        /// </summary>
        void InitializeSecurity()
        {
            if (m_streamAndNotificationReader.CallScriptOnWup)
            {
                string scriptFilepath = m_registryController.GetTheInitialStartupCmdScriptFilepath();
                InitializeScriptSecurityWatcher(scriptFilepath);
            }
        }

        /// <summary>
        /// Unloads driver communication and drops the script watcher, ignoring any failure. It then
        /// starts a device watcher thread unless one is still alive, so a later device event can
        /// run configuration again.
        /// </summary>
        public void DisableWOVfeature()
        {
            try
            {
                m_control.UnloadKsControl();
            }
            catch (Exception)
            {
            }

            if (m_scriptSecurityWatcher != null)
            {
                m_scriptSecurityWatcher.Dispose();
                m_scriptSecurityWatcher = null;
            }
            Logger.AudioServiceLogger.Instance.LogInfoMessage("Now awaiting for WOV compliant device enable.", Logger.ServiceLogComponentsMask.AudioService);
            try
            {
                if (m_deviceAddedWatcher == null || !m_deviceAddedWatcher.IsAlive)
                {
                    m_deviceAddedWatcher = new Thread(DeviceWatcherThread);
                    m_deviceAddedWatcher.Name = "DeviceAddedWatcherThread";
                    m_deviceAddedWatcher.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetStreamActionResetMethod(Action _reset)
        {
            m_resetSteamActionMethod = _reset;
        }

        public void ResetStreamAction()
        {
            m_resetSteamActionMethod?.Invoke();
        }

        public bool InitializeKsControl()
        {
            return m_control.InitializeKsControl();
        }

        /// <summary>
        /// The setter takes m_syncScriptTrust, so a change cannot fall between
        /// BeginWovConfiguration's trust check and its write to CallScriptOnWup.
        /// </summary>
        public bool IsScriptTrusted
        {
            get
            {
                return m_isScriptTrusted;
            }
            private set
            {
                lock (m_syncScriptTrust)
                {
                    m_isScriptTrusted = value;
                }
            }
        }

        public bool IsKsControlActive { get; private set; }
        /// <summary>
        /// True only when a reader exists and its thread is alive.
        /// </summary>
        public bool IsReaderThreadAlive()
        {
            if (m_streamAndNotificationReader != null && m_streamAndNotificationReader.IsReaderThreadAlive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up each configured assistant's session with the flag true. For any session found,
        /// its stream is destroyed by process id and the session is then signalled with the
        /// language-mismatch error.
        /// </summary>
        public void HandleHwkwsLanguagePriority()
        {
            m_wovConfiguration.GetPaConfigurations().ForEach(config =>
            {
                IWovSession paHwkwsSession = m_wovSessionManager.GetWovSession(config.Assistant, true);
                if (paHwkwsSession != null)
                {
                    m_wovSessionManager.DestroyStream(paHwkwsSession.Pid);
                    paHwkwsSession.SetEvent(CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_LANGUAGE_MISMATCH);
                }
            });
        }

        /// <summary>
        /// Re-initializes the driver only when there is no live reader thread. A new reader (with
        /// its running thread) then replaces the old one for the session manager.
        /// </summary>
        bool Restart()
        {
            if (m_streamAndNotificationReader == null || !m_streamAndNotificationReader.IsReaderThreadAlive)
            {
                Logger.AudioServiceLogger.Instance.LogInfoMessage("Initializing driver communication.", Logger.ServiceLogComponentsMask.AudioService);
                try
                {
                    // Goes through the singleton. An exception is logged and rethrown to the
                    // caller.
                    IsKsControlActive = Instance.InitializeKsControl();
                }
                catch (Exception)
                {
                    Logger.AudioServiceLogger.Instance.LogMessage("An error has occurred while initializing driver communication! Notifications won't be send.", EventLogEntryType.Error, Logger.ServiceLogComponentsMask.AudioService);
                    throw;
                }
                if (!IsKsControlActive)
                {
                    Logger.AudioServiceLogger.Instance.LogWarningMessage("No audio endpoint supports Intel(R) Wake on Voice.", Logger.ServiceLogComponentsMask.AudioService);
                    return false;
                }
                // Carries the script-on-wake-up flag from the old reader to the new one. With no
                // old reader it starts false.
                bool callScriptOnWup = m_streamAndNotificationReader?.CallScriptOnWup ?? false;
                // The old reader is disposed before its replacement is created and passed to the
                // session manager.
                m_streamAndNotificationReader?.Dispose();
                m_streamAndNotificationReader = new StreamAndNotificationReader(this);
                m_streamAndNotificationReader.CallScriptOnWup = callScriptOnWup;
                m_wovSessionManager.Initialize(this, m_streamAndNotificationReader);
            }
            return true;
        }

        /// <summary>
        /// Loops until exit is signalled, settings cannot be read, or a device event leads to a
        /// successful Restart and configuration. A failed Restart, or any other exception in the
        /// loop, is logged and the thread waits for the next event.
        /// </summary>
        void DeviceWatcherThread()
        {
            m_isDeviceAddedWatcherRunning = true;

            Logger.AudioServiceLogger.Instance.LogInfoMessage("Now awaiting for WOV compliant device enable.", Logger.ServiceLogComponentsMask.AudioService);

            try
            {
                EventWaitHandle driverEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
                // Wraps the driver's config wait handle in an EventWaitHandle so it can sit in the
                // WaitAny array next to the managed events.
                driverEvent.SafeWaitHandle = Instance.GetWovConfigWaitHandle().SafeWaitHandle;

                m_awaitedEvents[m_deviceAddedWatcherExitEventInd] = m_deviceAddedWatcherExitEvent;
                m_awaitedEvents[m_deviceAddedEventInd] = driverEvent;
                m_awaitedEvents[m_deviceAddedManagedEventInd] = DeviceAddedEvent;

                bool cont = true;
                do
                {
                    int index = WaitHandle.WaitAny(m_awaitedEvents);
                    if (index == m_deviceAddedWatcherExitEventInd)
                    {
                        cont = false;
                    }
                    else if (index == m_deviceAddedEventInd ||
                             index == m_deviceAddedManagedEventInd)
                    {
                        try
                        {
                            Logger.AudioServiceLogger.Instance.LogInfoMessage("Device event detected, configuring the WOV feature...", Logger.ServiceLogComponentsMask.AudioService);

                            IntelWovSetupConfiguration intelWovSetupData = default(IntelWovSetupConfiguration);
                            // Only WOV_SETUP_ERROR_OTHER stops the thread. cont is cleared before
                            // the throw, so the inner catch logs the error and the loop then ends.
                            if (m_registryController.GetRegistryOptions(ref intelWovSetupData) == CalrinoAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER)
                            {
                                cont = false;
                                throw new ApplicationException("Failed to retrieve settings from the storage.");
                            }
                            
                            m_modelsControl.SetModelsPath(intelWovSetupData.userModelsPath);
                            
                            if (!Restart())
                            {
                                Logger.AudioServiceLogger.Instance.LogMessage("Couldn't configure WoV! No device supports Intel(R) Wake on Voice.", EventLogEntryType.Error, Logger.ServiceLogComponentsMask.AudioService);
                            }
                            else
                            {
                                // Uses the settings just read, then starts watching the startup
                                // script if the reader calls it.
                                BeginWovConfiguration(intelWovSetupData.wovMasterEnable, intelWovSetupData.useInitialStartupCmd);

                                InitializeSecurity();
                                cont = false;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.AudioServiceLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error, Logger.ServiceLogComponentsMask.AudioService);
                        }
                    }
                } while (cont);

                Logger.AudioServiceLogger.Instance.LogInfoMessage("Device watcher thread stopped.", Logger.ServiceLogComponentsMask.AudioService);
            }
            catch (Exception e)
            {
                Logger.AudioServiceLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error, Logger.ServiceLogComponentsMask.AudioService);
            }
            // Cleared on every way out of the method. Dispose polls this flag.
            m_isDeviceAddedWatcherRunning = false;
        }

        /// <summary>
        /// Holds m_syncCalls for the whole pass, so it never overlaps stream creation, stopping or
        /// status queries. Throws StartupConditionsNotSatisfiedException when WoV is unsupported
        /// and the registry does not say to ignore startup conditions.
        /// </summary>
        public void BeginWovConfiguration(bool _isEnabled, bool _callScripOnWup)
        {
            lock (m_syncCalls)
            {
                Logger.AudioServiceLogger.Instance.LogInfoMessage("Initiating WOV configuration process.", Logger.ServiceLogComponentsMask.AudioService);

                // Calling the script on wake-up is allowed only while the script is trusted. An
                // untrusted script forces the flag off, whatever the caller asked.
                lock (m_syncScriptTrust)
                {
                    if (m_isScriptTrusted)
                    {
                        m_streamAndNotificationReader.CallScriptOnWup = _callScripOnWup;
                    }
                    else
                    {
                        m_streamAndNotificationReader.CallScriptOnWup = false;
                    }
                }

                bool isEnabled;
                IsWOVEnabled(out isEnabled);

                m_wovApiMode = GetWovAPIMode();

                bool isWovSupported = IsWOVSupported();

                Logger.AudioServiceLogger.Instance.LogInfoMessage($"Wov Api mode: {m_wovApiMode}", Logger.ServiceLogComponentsMask.AudioService);
                Logger.AudioServiceLogger.Instance.LogInfoMessage($"Is WOV feature supported: {isWovSupported}", Logger.ServiceLogComponentsMask.AudioService);
                
                // The non-short-circuit & evaluates all three operands. Master enable is switched
                // on only when the driver reports it off, the caller asks for on, and WoV is
                // supported.
                if (!isEnabled & _isEnabled & isWovSupported)
                {
                    Logger.AudioServiceLogger.Instance.LogInfoMessage("Wov is disabled, enabling ...", Logger.ServiceLogComponentsMask.AudioService);
                    m_control.SetWovMasterEnable(true, true);
                }
                else if (!isWovSupported && !m_registryController.GetIgnoreStartupConditions())
                {
                    throw new DataTypes.Exceptions.StartupConditionsNotSatisfiedException("WOV feature is not supported!");
                }

                // True when the reader's notification state differs from the request. Example:
                // notifications off and _isEnabled true means they are enabled and Restart runs;
                // if Restart finds no device, they are turned off again and _isEnabled becomes
                // false, which skips the re-send below.
                bool isNotificationCommandIssued = m_streamAndNotificationReader.AreNotificationsEnabled != _isEnabled;

                if (isNotificationCommandIssued)
                {
                    if (!_isEnabled)
                    {
                        Logger.AudioServiceLogger.Instance.LogInfoMessage("Notifications will now be disabled.", Logger.ServiceLogComponentsMask.AudioService);
                        m_streamAndNotificationReader.SetWOVNotifications(false);
                    }
                    else
                    {
                        Logger.AudioServiceLogger.Instance.LogInfoMessage("Notifications will now be enabled.", Logger.ServiceLogComponentsMask.AudioService);
                        m_streamAndNotificationReader.SetWOVNotifications(true);
                        if (!Restart())
                        {
                            Logger.AudioServiceLogger.Instance.LogMessage("WoV capable device missing during configuration!", EventLogEntryType.Error, Logger.ServiceLogComponentsMask.AudioService);
                            try
                            {
                                m_streamAndNotificationReader.SetWOVNotifications(false);
                            }
                            catch (Exception)
                            {
                            }
                            _isEnabled = false;
                        }
                    }
                }

                // When notifications were already on and should stay on, they are switched off and
                // on again so the enable is sent once more.
                if (_isEnabled && !isNotificationCommandIssued)
                {
                    m_streamAndNotificationReader.SetWOVNotifications(false);
                    m_streamAndNotificationReader.SetWOVNotifications(true);
                }

                Logger.AudioServiceLogger.Instance.LogInfoMessage("WOV configuration process successfully initiated.", Logger.ServiceLogComponentsMask.AudioService);
            }
        }

        /// <summary>
        /// Fills the given KsStatus object's fields through the out-parameter overload.
        /// </summary>
        public bool GetKsStatus(KsStatus _ksStatus, string _deviceId = null)
        {
            return GetKsStatus(out _ksStatus.AreNotificationsEnabled, out _ksStatus.IsPreprocessingEnabled, out _ksStatus.ChannelsCount, out _ksStatus.RefChannelsCount,
            out _ksStatus.MicArrayLength, out _ksStatus.BitDepth, out _ksStatus.ContainerSize, out _ksStatus.DeviceInfo, _deviceId);
        }

        /// <summary>
        /// Queries the driver under m_syncCalls. Bit depth and container size are forced to 16
        /// unless both the registry option and Set24bitSupport(true) allow 24-bit; for example, a
        /// driver reporting 24/32 with the registry option off yields 16/16. Exceptions are logged
        /// and rethrown.
        /// </summary>
        public bool GetKsStatus(out bool _areWovNotificationsEnabled, out bool _isPreprocessingEnabled, out uint _micChannelsCount, out uint _referenceChannelsCount,
            out uint _ksMicCoordArrayLen, out ushort _bitDepth, out ushort _containerSize, out EndpointDeviceData _endpointInfo, string _deviceId = null)
        {
            bool ret = false;
            try
            {
                lock (m_syncCalls)
                {
                    ret = m_control.GetKsStatus(out _areWovNotificationsEnabled, out _isPreprocessingEnabled, out _micChannelsCount, out _referenceChannelsCount,
                                         out _ksMicCoordArrayLen, out _bitDepth, out _containerSize, out _endpointInfo, _deviceId);

                    if (!m_registryController.Get24BitSupport() || !m_is24bitSupported)
                    {
                        _containerSize = 16;
                        _bitDepth = 16;
                    }
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to retrieve KS status.\n" + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw;
            }

            return ret;
        }

        public bool GetMicArray(ref MiteRia.INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _micArrayGeometry)
        {
            bool ret = true;
            try
            {
                lock (m_syncCalls)
                {
                    ret = m_control.GetMicArray(ref _micArrayGeometry);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to retrieve KS mic array.\n" + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Records the startup data and arms WoV before touching the driver. The mode becomes
        /// detection mode when _mode is not the enum default and the registry asks for detection
        /// mode; otherwise _mode is kept. In detection mode RunStream is skipped, so the stream is
        /// started but not set to run.
        /// </summary>
        public void CreateKsStream(uint _pid, KsStatus _ksStatus, eIntcSpeechMode _mode, bool _preprocessed, out bool _usesPpDll)
        {
            eIntcSpeechMode calrinoSpeechMode = _mode != default(eIntcSpeechMode) && m_registryController.GetUseDetectionMode()
                ? eIntcSpeechMode.IntelSpeechModeDetection : _mode;

            WovStartupData.Pid = _pid;
            WovStartupData.MicChannelsCount = _ksStatus.ChannelsCount;
            WovStartupData.RefChannelsCount = _ksStatus.RefChannelsCount;
            WovStartupData.SpeechMode = calrinoSpeechMode;
            WovStartupData.Preprocessed = _preprocessed;
            WovStartupData.MicArrayLength = _ksStatus.MicArrayLength;

            IsWovArmed = true;

            try
            {
                lock (m_syncCalls)
                {
                    _usesPpDll = false;
                    // Statistics readers start first. Configurators then run their pre-creation
                    // phase with the caller's original _mode, not the derived one.
                    m_statisticsReaders.ForEach(reader => reader.StartIfSupported(_ksStatus, calrinoSpeechMode));
                    m_streamConfigurators.ForEach(configurator => configurator.ConfigureIfRequired(_ksStatus,
                    _mode, ConfigurationPhase.PreStreamCreation));
                    // One retry is made: the stream is stopped, the code waits one second, and the
                    // pre-creation configurators run again before the pipeline is loaded a second
                    // time. A second failure goes to the outer catch.
                    try
                    {
                        m_control.LoadKsPipeline(_ksStatus.ChannelsCount, _ksStatus.RefChannelsCount, _ksStatus.BitDepth, _ksStatus.ContainerSize, calrinoSpeechMode,
                                            _preprocessed, _ksStatus.MicArrayLength, out _usesPpDll);
                    }
                    catch (Exception e)
                    {
                        AudioServiceLogger.Instance.LogWarningMessage("An error occurred while trying to create KS stream.\n" + e.Message + "\nNow retrying stream creation...",
                                                               ServiceLogComponentsMask.AudioService);
                        m_control.StopKsStream();

                        Thread.Sleep(1000);
                        m_streamConfigurators.ForEach(configurator => configurator.ConfigureIfRequired(_ksStatus,
                        _mode, ConfigurationPhase.PreStreamCreation));
                        m_control.LoadKsPipeline(_ksStatus.ChannelsCount, _ksStatus.RefChannelsCount, _ksStatus.BitDepth, _ksStatus.ContainerSize, calrinoSpeechMode,
                                            _preprocessed, _ksStatus.MicArrayLength, out _usesPpDll);
                    }

                    string msg = "Now creating " + (_preprocessed ? "preprocessed" : "raw") + " stream:\n" +
                                 $"\tMode: {calrinoSpeechMode}\n" +
                                 "\tPreprocessing: " + (_usesPpDll ? "DLL" : "FW") + ".\n\tUsed device: " + _ksStatus.DeviceInfo.FriendlyName;

                    AudioServiceLogger.Instance.LogInfoMessage(msg, ServiceLogComponentsMask.AudioService);
                    // Creates the stream with this process's id. Post-creation configurators run
                    // only after this step.
                    m_control.CreateKsStream((uint)Process.GetCurrentProcess().Id);
                    m_streamConfigurators.ForEach(configurator => configurator.ConfigureIfRequired(_ksStatus,
                    _mode, ConfigurationPhase.PostStreamCreation));
                    AudioServiceLogger.Instance.LogInfoMessage("Starting stream...", ServiceLogComponentsMask.AudioService);
                    m_control.StartStream();
                    if (calrinoSpeechMode != eIntcSpeechMode.IntelSpeechModeDetection)
                    {
                        RunStream();
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure, WoV is disarmed and the driver stream is stopped before the
                // exception is rethrown.
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to create KS stream.\n" + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                IsWovArmed = false;
                m_control.StopKsStream();
                throw;
            }
        }

        public void RunStream()
        {
            try
            {
                lock (m_syncCalls)
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Setting KS stream to run state...", ServiceLogComponentsMask.AudioService);
                    m_control.RunStream();
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to run KS stream.\n" + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw;
            }
        }

        /// <summary>
        /// Configurators are reset before the driver stream stops, and statistics reading stops
        /// last. Errors are logged and rethrown.
        /// </summary>
        public void StopKsStream()
        {
            try
            {
                lock (m_syncCalls)
                {
                    m_streamConfigurators.ForEach(configurator => configurator.Reset());
                    m_control.StopKsStream();
                    IsWovArmed = false;

                    m_statisticsReaders.ForEach(reader => reader.StopReading());
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to stop KS stream.\n" + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw;
            }
        }

        /// <summary>
        /// DeviceWatcherThread waits on this same handle for device events.
        /// </summary>
        public WaitHandle GetWovConfigWaitHandle()
        {
            return m_control.WovConfigWaitHandle();
        }

        public CalrinoAudioTypes.eWoVSetupErrorCodes IsWOVEnabled(out bool _isWOVEnabled)
        {
            bool isWOVEnabled = false;
            int ret = 0;
            _isWOVEnabled = isWOVEnabled;
            return (CalrinoAudioTypes.eWoVSetupErrorCodes)ret;
        }

        public bool IsWOVSupported()
        {
            return true;
        }

        /// <summary>
        /// Errors are logged, not rethrown, so a caller cannot tell that the mode failed to change.
        /// </summary>
        public void SetWovAPIMode(Calrino_WOV_API_Mode _apiMode)
        {
            try
            {
                lock (m_syncWoVAPIMode)
                {
                    m_control.SetWovAPIMode(_apiMode);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }
        }

        /// <summary>
        /// Falls back to Windows VAD mode when the driver query throws. The constructor's strategy
        /// choice then sees that default.
        /// </summary>
        public Calrino_WOV_API_Mode GetWovAPIMode()
        {
            Calrino_WOV_API_Mode ret = Calrino_WOV_API_Mode.Calrino_WOV_API_Mode_Windows_VAD;
            try
            {
                lock (m_syncWoVAPIMode)
                {
                    ret = m_control.GetWovAPIMode();
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }
            return ret;
        }

        public void SetModelsPath(string modelsPath)
        {
            m_modelsControl.SetModelsPath(modelsPath);
        }

        /// <summary>
        /// Watches only the script's file name inside its directory. Handlers are attached and
        /// trust is set before EnableRaisingEvents, so no event arrives before trust is set.
        /// </summary>
        void InitializeScriptSecurityWatcher(string _scriptFilepath)
        {
            m_scriptSecurityWatcher = new System.IO.FileSystemWatcher(Path.GetDirectoryName(_scriptFilepath), Path.GetFileName(_scriptFilepath));
            m_scriptSecurityWatcher.NotifyFilter = FilterFileChanges;
            m_scriptSecurityWatcher.Changed += OnChanged;
            m_scriptSecurityWatcher.Deleted += HandleDistrustEvent;
            m_scriptSecurityWatcher.Renamed += HandleDistrustEvent;
            m_scriptSecurityWatcher.Created += HandleDistrustEvent;
            m_scriptSecurityWatcher.Error += OnError;

            IsScriptTrusted = true;
            m_scriptSecurityWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A content change keeps trust unless the registry now gives an empty script path. Any
        /// failure during the check revokes trust and turns off the script call.
        /// </summary>
        void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                string msg = "Detected initialStartupCmd script change.";
                if (m_registryController.GetTheInitialStartupCmdScriptFilepath() == "")
                {
                    IsScriptTrusted = false;
                    m_streamAndNotificationReader.CallScriptOnWup = false;
                    msg += " Script can no longer be trusted.";
                }
                Logger.AudioServiceLogger.Instance.LogInfoMessage(msg, Logger.ServiceLogComponentsMask.AudioService);
            }
            catch (Exception)
            {
                IsScriptTrusted = false;
                try
                {
                    m_streamAndNotificationReader.CallScriptOnWup = false;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Deletion, rename or creation of the script always revokes trust and stops the reader
        /// from calling it. Exceptions are swallowed inside the handler.
        /// </summary>
        void HandleDistrustEvent(object source, EventArgs e)
        {
            try
            {
                IsScriptTrusted = false;
                Logger.AudioServiceLogger.Instance.LogInfoMessage("Detected initialStartupCmd file change. Script can no longer be trusted.", Logger.ServiceLogComponentsMask.AudioService);
                m_streamAndNotificationReader.CallScriptOnWup = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A watcher error is treated like a distrust event, and the exception message is logged.
        /// </summary>
        void OnError(object source, ErrorEventArgs e)
        {
            try
            {
                IsScriptTrusted = false;
                Logger.AudioServiceLogger.Instance.LogMessage("An error has occurred while watching initialStartupCmd file changes. Script can no longer be trusted. Error message:\n" + e.GetException().Message, EventLogEntryType.Error, Logger.ServiceLogComponentsMask.AudioService);
                m_streamAndNotificationReader.CallScriptOnWup = false;
            }
            catch (Exception)
            {
            }
        }

        public IIntelWovControl GetDriverController()
        {
            return m_control;
        }

        public IWovConfiguration GetWovConfiguration()
        {
            return m_wovConfiguration;
        }

        public IAudioRegistryController GetRegistryController()
        {
            return m_registryController;
        }

        public IMicrophoneAccessVerifier GetMicrophoneAccessVerifier()
        {
            return m_micAccessVerifier;
        }

        public IPpDllClient GetPpDllClient(PersonalAssistant _assistant)
        {
            return m_multiPpDllController.GetPpDllClient(_assistant);
        }

        public byte[] GetPpDllClientConfig(PersonalAssistant _assistant, int _channelsCount)
        {
            return m_multiPpDllController.GetPpConfiguration(_assistant, _channelsCount);
        }

        /// <summary>
        /// Set once, by CheckFarfieldSupport in the constructor.
        /// </summary>
        public bool GetFarfieldEnabled()
        {
            return m_isFarfieldSupported;
        }

        /// <summary>
        /// Asks each statistics reader for a read. Readers are started by CreateKsStream and
        /// stopped by StopKsStream.
        /// </summary>
        public void ReadStatistics()
        {
            m_statisticsReaders.ForEach(reader => reader.ReadStatistics());
        }

        public IWovSessionManager GetWovSessionManager()
        {
            return m_wovSessionManager;
        }

        public IMultiChannelWovConfigSerializer GetMultiChannelWovConfigSerializer()
        {
            return m_multichannelCfgSerializer;
        }

        public IIntelIOCTLControl GetIoctlControl()
        {
            return m_ioctlControl;
        }

        public WovMode GetWovMode()
        {
            return m_registryController.GetWovMode();
        }

        public void Set24bitSupport(bool _isSupported)
        {
            m_is24bitSupported = _isSupported;
        }

        /// <summary>
        /// Acts only when no assistant is registered when queried with the flag false. It
        /// subscribes default vendor and language values, which GetVendorAndLanguage may override,
        /// and registers a PDT only after the subscription succeeds; the first failing code is
        /// returned. With assistants already present it returns success without calling the proxy.
        /// </summary>
        public MultiPaSetupErrorCodes SubscribeAssistantForOldApi()
        {
            if (!m_wovConfiguration.GetRegisteredAssistants(false).Any())
            {
                IIntelMultiPaSetupProxy multiPaClient = MultiPaSetupProxyFactory.Create(this, m_wovSessionManager);
                Logger.AudioServiceLogger.Instance.LogVerboseMessage("Old Api: subscribing Echo assistant.", ServiceLogComponentsMask.AudioService);
                uint defaultLanguageId = 0x409;
                string defaultVendorName = "Echo";

                GetVendorAndLanguage(ref defaultVendorName, ref defaultLanguageId);

                var errorCode = (MultiPaSetupErrorCodes)multiPaClient.AssistantSubscribe(PersonalAssistant.AutoSubscribeGuid, defaultVendorName, defaultLanguageId);

                if (errorCode == MultiPaSetupErrorCodes.MultiPaSuccess)
                {
                    errorCode = (MultiPaSetupErrorCodes)multiPaClient.RegisterPdt(PersonalAssistant.AutoSubscribeGuid, 0);
                }

                return errorCode;
            }

            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        /// <summary>
        /// Scales both current working set limits by _multiplier and keeps the existing flags.
        /// Example: multiplier 2 with a minimum of 100 and a maximum of 700 requests 200 and 1400.
        /// Returns false when the sizes cannot be read or the new ones are rejected.
        /// </summary>
        bool MultiplyProcessWorkingSetSize(int _multiplier)
        {
            int oldMinSize;
            int oldMaxSize;
            var handle = Process.GetCurrentProcess().Handle;
            QUOTA_LIMITS_HARDWS flags;
            if (Win32NativeMethods.GetProcessWorkingSetSizeEx(handle, out oldMinSize,
                    out oldMaxSize, out flags))
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Initial process working set sizes to be multiplied by {_multiplier}: \nmin: {oldMinSize}, \nmax: {oldMaxSize}",
                    ServiceLogComponentsMask.AudioService);
                return Win32NativeMethods.SetProcessWorkingSetSizeEx(handle, _multiplier * oldMinSize, _multiplier * oldMaxSize, flags);
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when the driver query throws, and the failure is logged at info level.
        /// </summary>
        uint GetMaxWupConfigSize(ConfigurationStage _stage)
        {
            uint res=0;

            try
            {
                res = m_control.GetMaxWupConfigSize(_stage);
                AudioServiceLogger.Instance.LogInfoMessage($"{_stage} stage max wup config size: {res}.", ServiceLogComponentsMask.AudioService);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Failed to get max wup data size.\n{e}", ServiceLogComponentsMask.AudioService);
            }

            return res;
        }

        /// <summary>
        /// Support is inferred only from whether the parameter read throws. The value read into
        /// channelsNumber is not used.
        /// </summary>
        void CheckFarfieldSupport()
        {
            try
            {
                uint channelsNumber = 0;
                m_ioctlControl.GetTinyParameter(IOCTL_FEATURE.FEATURE_WOV, 8u, ref channelsNumber);

                AudioServiceLogger.Instance.LogInfoMessage("Farfield is supported by driver.", Logger.ServiceLogComponentsMask.AudioService);
                m_isFarfieldSupported = true;
            }
            catch
            {
                AudioServiceLogger.Instance.LogInfoMessage("Farfield is not supported by driver.", Logger.ServiceLogComponentsMask.AudioService);
                m_isFarfieldSupported = false;
            }
        }

        /// <summary>
        /// Subscribes the HWKWS assistant and registers its PDT only when it is not already
        /// registered, the API mode is Windows VAD, and the registry language maps to a nonzero id.
        /// It reads m_wovApiMode, which BeginWovConfiguration refreshes.
        /// </summary>
        void SubscribeHwkwsAssistantsIfRequired()
        {
            if (!m_wovConfiguration.GetRegisteredAssistants(true).Any(config => config.Assistant.Id.Equals(PersonalAssistant.HwkwsAssistant.Id)))
            {
                var setupProxy = MultiPaSetupProxyFactory.Create(this, m_wovSessionManager);
                AudioServiceLogger.Instance.LogInfoMessage($"OldApi support: wovApiMode: {m_wovApiMode}, HWKWS language: {m_registryController.GetCortanaLanguage()}.", ServiceLogComponentsMask.AudioService);
                uint langId = ConversionHelper.GetLanguageId(m_registryController.GetCortanaLanguage());
                if (m_wovApiMode == Calrino_WOV_API_Mode.Calrino_WOV_API_Mode_Windows_VAD && langId > 0)
                {
                    AudioServiceLogger.Instance.LogInfoMessage($"OldApi support: Auto subscribe HWKWS for language: {langId}.", ServiceLogComponentsMask.AudioService);
                    setupProxy.AssistantSubscribe(PersonalAssistant.HwkwsAssistant.Id, PersonalAssistant.HwkwsAssistant.Acronym, langId);
                    setupProxy.RegisterPdt(PersonalAssistant.HwkwsAssistant.Id, 0);
                }
            }
        }

        /// <summary>
        /// Derives values from the blob path's folders. Example: for root/V/a/L/blob, the blob's
        /// parent L supplies the language and the folder two levels above L, V, becomes the vendor
        /// name. Both ref values change only when L maps to a nonzero language id. A malformed path
        /// is logged and leaves the defaults unchanged.
        /// </summary>
        void GetVendorAndLanguage(ref string _vendorName, ref uint _language)
        {
            var vendorAndLanguagePaths = m_registryController.GetRegistryOptions();
            if (!String.IsNullOrEmpty(vendorAndLanguagePaths.intelDataBlobObjPath))
            {
                try
                {
                    var intelVoiceFolder = Directory.GetParent(vendorAndLanguagePaths.intelDataBlobObjPath);
                    var vendorNameFolder = Directory.GetParent(Directory.GetParent(intelVoiceFolder.FullName).FullName);
                    var language = ConversionHelper.GetLanguageId(intelVoiceFolder.Name);
                    if (language > 0)
                    {
                        _language = language;
                        _vendorName = vendorNameFolder.Name;
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogMessage($"Unable to determine desired vendor name and language from intelDataBlobObjPath: {vendorAndLanguagePaths.intelDataBlobObjPath}. " +
                            $"Default values will be used.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    }
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogMessage($"Invalid path provided in intelDataBlobObjPath registry key: {vendorAndLanguagePaths.intelDataBlobObjPath}.\n Inner message: {e}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                }
            }
        }
    }
}
