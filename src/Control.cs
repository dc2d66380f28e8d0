/*
 * Manages the lifetime of the wake-on-voice driver connection through a lazily created singleton
 * that owns the driver wrapper and the models control. Init reads settings from the registry and
 * loads the PP module, then does one of two things: it starts the reader thread and applies the
 * configuration, or, when no capable endpoint answers, it starts a device-watcher thread that
 * waits on the driver's configuration event and retries later. Calls that reach the driver are
 * serialized on the static m_syncCalls lock, API-mode calls on m_syncWoVAPIMode, and the script
 * trust flag on m_syncScriptTrust. A FileSystemWatcher on the startup script revokes trust and
 * turns off the script call when the script changes. Dispose tells the watcher thread to exit,
 * waits briefly, then turns master enable off and releases the wrapper.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace MiteRia
{
    /// <summary>
    /// This class provides the ability to start, stop and manage threads handling
    /// the WOV driver communication
    /// </summary>
    public class Control : IDisposable
    {
        /// <summary>
        /// Runs StreamAndNotificationReader.Instance.ThreadRun; it is replaced by Init and by
        /// Restart, which only builds a new one when this one is null or no longer alive.
        /// </summary>
        private static Thread  m_readerThread = null;


        /// <summary>
        /// Thread running DeviceWatcherThread; it is created only while no WOV-capable endpoint has
        /// been initialized.
        /// </summary>
        private static Thread m_deviceAddedWatcher = null;
        /// <summary>
        /// Index of the exit event in m_awaitedEvents; WaitAny returns the lowest signalled index,
        /// so an exit request wins over a device event arriving at the same time.
        /// </summary>
        private const int m_deviceAddedWatcherExitEventInd = 0;
        /// <summary>
        /// Index of the driver's configuration event in m_awaitedEvents, compared against the
        /// WaitAny result in DeviceWatcherThread.
        /// </summary>
        private const int m_deviceAddedEventInd = 1;
        /// <summary>
        /// Length of m_awaitedEvents: one exit event plus one device event.
        /// </summary>
        private const int m_awaitedHandlesCount = 2;
        /// <summary>
        /// Set and cleared by DeviceWatcherThread itself on entry and exit; Dispose polls it to
        /// know when the thread has finished.
        /// </summary>
        private volatile bool m_isDeviceAddedWatcherRunning;

        /// <summary>
        /// Auto-reset, so one Set releases a single WaitAny and the event returns to unsignalled.
        /// </summary>
        private AutoResetEvent m_deviceAddedWatcherExitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Filled by DeviceWatcherThread before its first WaitAny, using the two index constants
        /// above.
        /// </summary>
        private WaitHandle[] m_awaitedEvents = new WaitHandle[m_awaitedHandlesCount];

        /// <summary>
        /// Wrapper through which every driver call passes; created in the constructor with the
        /// registry log level and set to null in Dispose.
        /// </summary>
        private IntelWovControlWrapper m_control;
        /// <summary>
        /// Resolves the models path and per-device packages; the path is refreshed from the
        /// registry in Init, in the watcher thread and before level-2 configuration.
        /// </summary>
        private ModelsControl m_modelsControl = new ModelsControl();
        /// <summary>
        /// Volatile so a read from another thread sees the last value set by Init.
        /// </summary>
        private volatile bool m_ksCotrolActive;

        /// <summary>
        /// Serializes driver operations; the lock is reentrant, so SetConfiguration and GetKsStatus
        /// can be called while BeginWovConfiguration or CreateKsStream already hold it.
        /// </summary>
        private static object m_syncCalls = new object();
        /// <summary>
        /// Guards writes of the trust flag; BeginWovConfiguration takes it inside m_syncCalls, and
        /// the file-watcher handlers take only this lock, so the lock order stays the same
        /// everywhere.
        /// </summary>
        private static object m_syncScriptTrust = new object();
        /// <summary>
        /// Guards only the legacy/default API mode switch and query, independent of m_syncCalls.
        /// </summary>
        private static object m_syncWoVAPIMode = new object();

        /// <summary>
        /// Exists only when the startup script is to be called; it is disposed in DisableWOVfeature
        /// and in Dispose.
        /// </summary>
        FileSystemWatcher m_scriptSecurityWatcher = null;
        /// <summary>
        /// Covers name, directory, attribute, write-time and security changes, so any of these on
        /// the script file raises an event.
        /// </summary>
        const NotifyFilters FilterFileChanges = NotifyFilters.FileName | NotifyFilters.DirectoryName
            | NotifyFilters.Attributes | NotifyFilters.LastWrite | NotifyFilters.Security;
        /// <summary>
        /// Volatile so readers outside the lock see the latest trust state.
        /// </summary>
        private volatile bool m_isScriptTrusted;

        /// <summary>
        /// Volatile so a thread reading it without the lock sees a fully published instance.
        /// </summary>
        private static volatile Control m_instance = null;

        /// <summary> A static bool indicating whether the singleton was already created. </summary>
        private static bool m_isCreated = false;

        /// <summary> Singleton thread safe lock object. </summary>
        private static object m_syncObj = new object();

        // Enables thread safe singeltons upon the call for a instance Property
        public static Control Instance
        {
            // Creates the instance under m_syncObj on first access. If the constructor throws,
            // m_instance stays null and m_isCreated stays false, so the next access tries again.
            get
            {
                lock (m_syncObj)
                {
                    if (m_instance == null)
                    {
                        m_instance = new Control();

                        // .ctor was succesfully called and the instance created
                        m_isCreated = true;
                    }
                }
                return m_instance;
            }
        }
        /// <summary>
        /// Stays true once any instance was created; Dispose does not reset it even though it
        /// clears m_instance.
        /// </summary>
        public static bool IsCreated
        {
            get { return m_isCreated; }
            protected set { }
        }

        /// <summary>
        /// Private, so instances come only from Instance; the wrapper gets the service log level
        /// read from the registry.
        /// </summary>
        private Control()
        {

            int logLevel = WOVRegistryControler.GetServiceLogLevel();

            m_control = new IntelWovControlWrapper(logLevel);
        }

        /// <summary>
        /// Runs the full cleanup once and skips finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool m_disposed = false;
        /// <summary>
        /// m_disposed makes repeat calls do nothing. Watcher shutdown and wrapper release run on
        /// both paths, while the script watcher and singleton reference are cleared only when
        /// _disposing is true.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if( !m_disposed )
            {
                if (m_deviceAddedWatcher != null && m_isDeviceAddedWatcherRunning)
                {
                    // Wakes the watcher's WaitAny at the exit index so its loop ends.
                    m_deviceAddedWatcherExitEvent.Set();
                    // Polls up to 200 times with 5 ms sleeps, so the wait is at most about one
                    // second; cleanup then continues whether or not the thread has finished.
                    int i = 200;

                    while (m_isDeviceAddedWatcherRunning && i > 0)
                    {
                        System.Threading.Thread.Sleep(5);
                        --i;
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

                    // Clearing the singleton lets the next Instance access build a new Control.
                    if (m_instance != null)
                    {
                        m_instance = null;
                    }

                }


                if (m_control != null)
                {
                    // Master enable is turned off before the wrapper is released, so the driver is
                    // told to stop while the wrapper is still usable.
                    m_control.SetWOVMasterEnable(false, false);
                    m_control.Dispose();
                    m_control = null;
                }

                if (m_modelsControl != null)
                {
                    m_modelsControl.Dispose();
                    m_modelsControl = null;
                }

                m_syncObj = null;

                m_disposed = true;
            }
        }

        /// <summary>
        /// Returns true after the reader thread is started and the configuration is applied.
        /// Returns false when no endpoint is usable; in that case a watcher thread is left running
        /// to finish setup later. Throws ApplicationException when settings cannot be read or the
        /// PP module cannot load.
        /// </summary>
        public bool Init()
        {
            m_isDeviceAddedWatcherRunning = false;

            IntelWovSetupConfiguration setupConfiguration = new IntelWovSetupConfiguration();

            var errorCode = WOVRegistryControler.GetRegistryOptions(ref setupConfiguration);

            // Only these two error codes stop initialization; any other result continues with
            // whatever the configuration object holds.
            if (errorCode == IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_INVALID_VALUE)
            {
                throw new System.ApplicationException("Failed to initialize the settings storage.");
            }
            else if (errorCode == IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER)
            {
                throw new System.ApplicationException("Failed to retrieve settings from the storage.");
            }

            m_modelsControl.SetModelsPath(setupConfiguration.userModelsPath);

            // Trust starts granted; the file watcher revokes it later if the script is touched.
            m_isScriptTrusted = true;

            try
            {
                // Starts empty and is filled through the ref argument by the registry call.
                string dllName = "";
                WOVRegistryControler.GetPpDllName(ref dllName);
                m_control.LoadPpApiDll(dllName);
            }
            catch (Exception ex)
            {
                // Only the inner message is carried over, not the exception object.
                throw new System.ApplicationException("Failed to load PP module. Inner exception: " + ex.Message);
            }

            // Cleared before the attempt, so both the false result and the exception path leave it
            // false.
            IsKsControlActive = false;
            // Create the driver communication handler
            try
            {
                if (!InitializeKsControl())
                {
                    IntelEventLogger.Instance.LogMessage("No audio endpoint supports Contoso(R) Wake on Voice.", EventLogEntryType.Warning);
                }
                else
                {
                    IsKsControlActive = true;
                }
            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage("An error has occurred while initializing driver communication! Notifications won't be send.\n" + e.Message, EventLogEntryType.Warning);
                IsKsControlActive = false;
            }

            // When no endpoint is ready, DeviceWatcherThread later runs Restart,
            // BeginWovConfiguration and InitializeSecurity itself once the driver signals a
            // device.
            if (! IsKsControlActive)
            {
                IntelEventLogger.Instance.LogMessage("Now awaiting for WOV compliant device enable.", EventLogEntryType.Information);

                m_deviceAddedWatcher = new Thread(DeviceWatcherThread);
                m_deviceAddedWatcher.Start();
                return false;
            }

            // Tells any watcher thread that is still running to exit now that KS control is
            // active.
            if (m_isDeviceAddedWatcherRunning)
            {
                m_deviceAddedWatcherExitEvent.Set();
            }
            m_deviceAddedWatcher = null;

            // Must be set before InitializeSecurity, which reads this flag to decide whether to
            // watch the script.
            StreamAndNotificationReader.Instance.CallScriptOnWup = setupConfiguration.useInitialStartupCmd;

            InitializeSecurity();

            // Reader thread should be always running, regardless to the WOV state
            m_readerThread = new Thread(StreamAndNotificationReader.Instance.ThreadRun);
            // Started before BeginWovConfiguration so that Restart, called from it, finds a live
            // reader and does not create a second one.
            m_readerThread.Start();

            // Enable/Disable WOV and notifications, depends on the settings from the registries
            BeginWovConfiguration(setupConfiguration.wovMasterEnable, setupConfiguration.useInitialStartupCmd);

            return true;
        }

        /// <summary>
        /// Watches the script path from the registry only when the script call is enabled;
        /// otherwise no watcher is created and the trust flag keeps its value.
        /// </summary>
        private void InitializeSecurity()
        {
            // Watch the startup script for changes (if it is to be called)
            if (StreamAndNotificationReader.Instance.CallScriptOnWup)
            {
                string fileName = WOVRegistryControler.GetTheInitialStartupCmdScriptFilepath();
                InitializeScriptSecurityWatcher(fileName);
            }
        }

        /// <summary>
        /// Puts the service back into waiting mode: it unloads KS control, drops the script
        /// watcher, and starts a new device watcher thread. Failures in the unload and in the
        /// thread start are ignored.
        /// </summary>
        public void DisableWOVfeature()
        {
            try
            {
                m_control.UnloadKsControl();
            }
            catch (Exception)
            {
                ;
            }
            if (m_scriptSecurityWatcher != null)
            {
                m_scriptSecurityWatcher.Dispose();
                m_scriptSecurityWatcher = null;
            }

            IntelEventLogger.Instance.LogMessage("Now awaiting for WOV compliant device enable.", EventLogEntryType.Information);

            try
            {
                m_deviceAddedWatcher = new Thread(DeviceWatcherThread);
                m_deviceAddedWatcher.Start(); // Start the (new) device watching thread
            }
            catch (Exception)
            {
                ;
            }
            return;
        }


        /// <summary>
        /// Passes straight through to the wrapper; it returns false when no endpoint supports the
        /// feature and may throw on driver errors.
        /// </summary>
        public bool InitializeKsControl()
        {
            return m_control.InitilizeKsControl();
        }

        /// <summary>
        /// Reads without the lock and relies on the volatile field; writes go through the private
        /// setter under m_syncScriptTrust.
        /// </summary>
        public bool IsScriptTrusted {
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

        public bool IsKsControlActive
        {
            get
            {
                return m_ksCotrolActive;
            }
            private set
            {
                m_ksCotrolActive = value;
            }
        }

        /// <summary>
        /// False when no reader thread was ever created and also when one was created but not
        /// started, as Restart does while WOV is disabled.
        /// </summary>
        public bool IsReaderThreadAlive()
        {
            if ((m_readerThread != null) && m_readerThread.IsAlive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true at once when a reader is alive, without touching the driver. Otherwise it
        /// initializes KS control, returns false if no endpoint supports it, and builds a new
        /// reader thread. The thread is started only when the driver reports WOV enabled; if not,
        /// it stays unstarted and the next call rebuilds it.
        /// </summary>
        private bool Restart()
        {
            // Make sure there is a reader thread running
            if ((m_readerThread == null) || (false == m_readerThread.IsAlive))
            {
                IntelEventLogger.Instance.LogMessage("Initializing driver communication.\n", EventLogEntryType.Information);
                bool success = false;
                try
                {
                    success = Instance.InitializeKsControl();
                }
                catch (Exception)
                {
                    IntelEventLogger.Instance.LogMessage("An error has occurred while initializing driver communication! Notifications won't be send.", EventLogEntryType.Error);
                    // Logs and rethrows, so callers see the original exception.
                    throw;
                }
                if (!success)
                {
                    IntelEventLogger.Instance.LogMessage("No audio endpoint supports Contoso(R) Wake on Voice.", EventLogEntryType.Warning);
                    return false;
                }
                m_readerThread = new Thread(StreamAndNotificationReader.Instance.ThreadRun);
                
                bool isWOVEnabled;
                // A failed query is turned into an exception rather than treated as disabled.
                if (Instance.IsWOVEnabled(out isWOVEnabled) != IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_SUCCESS)
                {
                    throw new System.ApplicationException("Failed to communicate with the driver.");
                }
                if (isWOVEnabled)
                {
                    m_readerThread.Start();
                }
            }
            return true;
        }

        /// <summary>
        /// Waits for either the exit event or the driver's configuration event. On a device event
        /// it reloads settings, calls Restart, and when that succeeds applies the configuration and
        /// script watching and then ends. A failed Restart keeps it waiting for the next event.
        /// </summary>
        private void DeviceWatcherThread()
        {
            m_isDeviceAddedWatcherRunning = true;
            IntelEventLogger.Instance.LogMessage("Now awaiting for WOV compliant device enable.", EventLogEntryType.Information);

            try
            {
                // ownsHandle is false, so the native handle from the driver is not closed when
                // this wrapper is released.
                SafeWaitHandle nativeHandle = new SafeWaitHandle(Control.Instance.GetWovConfigWaitHandle(), false);
                EventWaitHandle controlEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
                controlEvent.SafeWaitHandle = nativeHandle;

                m_awaitedEvents[m_deviceAddedWatcherExitEventInd] = m_deviceAddedWatcherExitEvent;
                m_awaitedEvents[m_deviceAddedEventInd] = controlEvent;

                bool isWorking = true;

                do
                {
                    // Blocks with no timeout until one of the two events is signalled.
                    int waitSig = WaitHandle.WaitAny(m_awaitedEvents);

                    if (waitSig == m_deviceAddedWatcherExitEventInd)
                    {
                        isWorking = false;
                    }
                    else if (waitSig == m_deviceAddedEventInd)
                    {
                        try
                        {
                            IntelEventLogger.Instance.LogMessage("Device event detected, configuring the WOV feature...", EventLogEntryType.Information);

                            IntelWovSetupConfiguration setupConfiguration = new IntelWovSetupConfiguration();
                            // Only WOV_SETUP_ERROR_OTHER ends the loop. The throw lands in the
                            // catch below, which logs the message, and then the loop exits because
                            // isWorking is already false.
                            if (WOVRegistryControler.GetRegistryOptions(ref setupConfiguration) == IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER)
                            {
                                isWorking = false;
                                throw new System.ApplicationException("Failed to retrieve settings from the storage.");
                            }

                            m_modelsControl.SetModelsPath(setupConfiguration.userModelsPath);

                            // A false result keeps isWorking true, so the thread waits for another
                            // device event.
                            if (!Restart())
                            {
                                IntelEventLogger.Instance.LogMessage("Couldn't configure WoV! No device supports Contoso(R) Wake on Voice.", EventLogEntryType.Error);
                            }
                            else
                            {
                                BeginWovConfiguration(setupConfiguration.wovMasterEnable, setupConfiguration.useInitialStartupCmd);

                                InitializeSecurity();

                                // Setup succeeded, so the watcher's job is done.
                                isWorking = false;
                            }

                        }
                        catch (Exception e)
                        {
                            // Errors here are logged, and the loop continues unless isWorking was
                            // already cleared.
                            IntelEventLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error);
                        }
                    }
                }
                while (isWorking);
            }
            catch (Exception e)
            {
                // Catches setup failures before the loop, such as a failure to get the driver wait
                // handle, so the thread ends without an unhandled exception.
                IntelEventLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error);
            }

            // Reached on every exit path, so the polling loop in Dispose can finish.
            m_isDeviceAddedWatcherRunning = false;
        }


        /// <summary>
        /// Applies master enable and the script-call choice under m_syncCalls. Example:
        /// notifications off and _isEnabled true means the state changes, so master is enabled,
        /// notifications are turned on and Restart runs; if Restart fails, notifications go back
        /// off and _isEnabled becomes false, which skips the connection check. When the state is
        /// unchanged and enabled, the driver is probed and notifications are toggled off then on.
        /// </summary>
        public void BeginWovConfiguration(bool _isEnabled, bool _callScripOnWup)
        {
            lock (m_syncCalls)
            {
                // Read the driver enable status
                StreamAndNotificationReader.Instance.ReadWovStatus();

                IntelEventLogger.Instance.LogMessage("Initiating WOV configuration process.", EventLogEntryType.Information);

                // Protect access to script trust state with locking mechanism
                lock (m_syncScriptTrust)
                {
                    // Only allow the script call if the script is still trusted
                    if (IsScriptTrusted)
                    {
                        // The requested script setting is honoured only while the script is still
                        // trusted; otherwise the call is forced off.
                        StreamAndNotificationReader.Instance.CallScriptOnWup = _callScripOnWup;
                    }
                    else
                    {
                        StreamAndNotificationReader.Instance.CallScriptOnWup = false;
                    }
                }

                // Determine if Notifications should be toggled in the stream...
                bool notificationsStateWillChange = (StreamAndNotificationReader.Instance.AreNotificationsEnabled != _isEnabled);
                // Master enable and notifications are touched only when the requested state
                // differs from the reader's current state.
                if (notificationsStateWillChange)
                {

                    // Enable/Disable the master device
                    m_control.SetWOVMasterEnable(_isEnabled, true);

                    if (!_isEnabled)
                    {
                        // Disable wov notifications and stop listening
                        IntelEventLogger.Instance.LogMessage("Notifications will now be disabled.", EventLogEntryType.Information);

                        StreamAndNotificationReader.Instance.SetWOVNotifications(false);

                        // 'Turn off' the reader,limit processor usage, kill the last open handle
                        StreamAndNotificationReader.Instance.CloseFileHandles();
                    }
                    else
                    {
                        IntelEventLogger.Instance.LogMessage("Notifications will now be enabled.", EventLogEntryType.Information);

                        StreamAndNotificationReader.Instance.SetWOVNotifications(true);

                        // Restart here makes sure a reader thread exists now that notifications
                        // are on.
                        if (!Restart())
                        {
                            IntelEventLogger.Instance.LogMessage("WoV capable device missing during configuration!", EventLogEntryType.Error);

                            if (_isEnabled != false)
                            {
                                try
                                {
                                    StreamAndNotificationReader.Instance.SetWOVNotifications(false);
                                }
                                catch (Exception)
                                {
                                    ;
                                }
                                // Clearing the local makes the connection probe below skip a
                                // device that is missing.
                                _isEnabled = false;
                            }
                        }
                    }
                }

                // Check for lost connection between the APP and the KS driver...
                if (_isEnabled)
                {
                    // Is the connection broken?...
                    try
                    {
                        bool areWoVNotificationsEnabled;
                        bool isPreprocessingEnabled;
                        uint micChannelsCount;
                        uint referenceChannelsCount;
                        uint ksMicCoordArrayLen;
                        string deviceName;

                        // Used only as a connection probe and its outputs are discarded; it takes
                        // m_syncCalls again on the same thread, which the reentrant lock allows.
                        Instance.GetKsStatus(out areWoVNotificationsEnabled, out isPreprocessingEnabled, out micChannelsCount, out referenceChannelsCount, out ksMicCoordArrayLen, out deviceName);

                    }
                    catch (Exception e)
                    {
                        IntelEventLogger.Instance.LogMessage("Driver connection lost during initialization!\nPlease re-enable WOV notifications in order to establish new connection. Inner message:\n" + e.Message, EventLogEntryType.Error);

                        // Go 'back to sleep'...
                        Instance.DisableWOVfeature();
                        StreamAndNotificationReader.Instance.SetWOVNotifications(false);
                        throw;
                    }

                    // If notifications state didn't change, force the driver to re-send its state...
                    if (notificationsStateWillChange == false)
                    {
                        // Toggling off then on makes the driver re-send its state even though the
                        // requested state matched the current one.
                        StreamAndNotificationReader.Instance.SetWOVNotifications(false);
                        StreamAndNotificationReader.Instance.SetWOVNotifications(true);
                    }
                }
                IntelEventLogger.Instance.LogMessage("WOV configuration process successfully initiated.", EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Chooses the sensitivity and blob sent to the driver. With no user models path, the
        /// default KPD sensitivity and blob are used, and it throws if the reserved object path is
        /// also empty. With a user path and a package found for the device, the user KPD
        /// sensitivity and the package path replace them. The SV sensitivity and reserved data
        /// always come from the config.
        /// </summary>
        public void SetConfiguration(IntelWovSetupConfiguration _config, string _deviceName)
        {
            lock (m_syncCalls)
            {
                uint kpdSensitivity = _config.intelKPDSensitivity;
                uint svSensitivity = _config.userSVSensitivity;
                string reservedData = _config.intelDataReservedObjPath;
                string dataBlob = _config.intelDataBlobObjPath;

                // An empty user models path means the defaults are used, which require the
                // reserved object path to be present.
                if (_config.userModelsPath == "")
                {
                    if (_config.intelDataReservedObjPath == "")
                    {
                        throw new System.ApplicationException("Models file missing.");
                    }
                }
                else
                {
                    IntelEventLogger.Instance.LogMessage("Looking for WoV configuration for device: " + _deviceName, EventLogEntryType.Information);

                    string filename = m_modelsControl.GetLpePackagePath(_deviceName);

                    // No package for this device keeps the default KPD sensitivity and blob even
                    // though a user models path is set.
                    if (!String.IsNullOrEmpty(filename))
                    {
                        kpdSensitivity = _config.userKPDSensitivity;
                        dataBlob = filename;
                        IntelEventLogger.Instance.LogMessage("Using configuration: " + filename, EventLogEntryType.SuccessAudit);
                    }
                }

                m_control.SetConfiguration(kpdSensitivity, svSensitivity, reservedData, dataBlob);

                IntelEventLogger.Instance.LogMessage("Stream successfully configured. Config: ", EventLogEntryType.Information);
            } // lock (m_syncCalls)
        }

        /// <summary>
        /// Delegates to the reader singleton; this class keeps no power-mode state.
        /// </summary>
        public eIntcPowerModeTypeWrapper GetSupportedPowerMode()
        {
            return StreamAndNotificationReader.Instance.GetSupportedPowerMode();
        }

        /// <summary>
        /// Runs the query under m_syncCalls. Locals with default values are handed by ref to the
        /// wrapper and then copied to the outs. Driver exceptions are logged and rethrown; the
        /// return value is the wrapper's result.
        /// </summary>
        public bool GetKsStatus(out bool _areWovNotificationsEnabled, out bool _isPreprocessingEnabled, out uint _micChannelsCount, out uint _referenceChannelsCount, out uint _ksMicCoordArrayLen, out string _deviceName)
        {
            bool result = false;

            try
            {
                lock (m_syncCalls)
                {
                    bool areWovNotificationsEnabled = false;
                    bool isPreprocessingEnabled = false;
                    uint micChannelsCount = 0;
                    uint referenceChannelsCount = 0;
                    uint ksMicCoordArrayLen = 0;
                    string deviceName = "";

                    result = m_control.GetKsStatus(ref areWovNotificationsEnabled, ref isPreprocessingEnabled, ref micChannelsCount, ref referenceChannelsCount, ref ksMicCoordArrayLen, ref deviceName);


                    _areWovNotificationsEnabled = areWovNotificationsEnabled;
                    _isPreprocessingEnabled = isPreprocessingEnabled;
                    _micChannelsCount = micChannelsCount;
                    _referenceChannelsCount = referenceChannelsCount;
                    _ksMicCoordArrayLen = ksMicCoordArrayLen;
                    _deviceName = deviceName;
                }

            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage("An error occurred while trying to retrieve KS status.\n" + e.Message, EventLogEntryType.Error);
                throw;
            }
            return result;
        }


        /// <summary>
        /// The caller's usNumberOfMicrophones is treated as a capacity. Example: capacity 4 and
        /// driver reports 2 gives 2 coordinates copied and the count set to 2; capacity 6 and
        /// driver reports 8 gives 6 copied and the count set to 8. With capacity 0, no coordinate
        /// array is allocated and only the header fields are copied.
        /// </summary>
        public bool GetMicArray(ref INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _micArrayGeometry)
        {
            bool result = true;
            try
            {

                lock (m_syncCalls)
                {
                    IntelKsAudioMicArrayGeometryWrapper micArrayGeometry = new IntelKsAudioMicArrayGeometryWrapper();

                    ushort numberOfMicrophones = _micArrayGeometry.usNumberOfMicrophones;

                    if (numberOfMicrophones > 0)
                    {
                        // Replaces the caller's coordinate array with a fresh one of the requested
                        // size before filling it.
                        _micArrayGeometry.KsMicCoord = new INTEL_AUDIO_KSAUDIO_MICROPHONE_COORDINATES[numberOfMicrophones];

                        micArrayGeometry.usNumberOfMicrophones = numberOfMicrophones;

                        micArrayGeometry.KsMicCoord = new IntelKSAudioMicCoordinatesWrapper[numberOfMicrophones];

                        for (int i = 0; i < numberOfMicrophones; ++i)
                        {
                            // Every wrapper slot is allocated before the driver call so that the
                            // driver can fill each entry.
                            micArrayGeometry.KsMicCoord[i] = new IntelKSAudioMicCoordinatesWrapper();
                        }
                    }

                    result = m_control.GetMicArray(micArrayGeometry);

                    // Copies the smaller of the requested and reported counts, so neither array is
                    // indexed past what it holds.
                    numberOfMicrophones = (numberOfMicrophones < micArrayGeometry.usNumberOfMicrophones) ? numberOfMicrophones : micArrayGeometry.usNumberOfMicrophones;

                    for (ushort i = 0; i < numberOfMicrophones; ++i)
                    {
                        _micArrayGeometry.KsMicCoord[i].usType = micArrayGeometry.KsMicCoord[i].usType;
                        _micArrayGeometry.KsMicCoord[i].wHorizontalAngle = micArrayGeometry.KsMicCoord[i].wHorizontalAngle;
                        _micArrayGeometry.KsMicCoord[i].wVerticalAngle = micArrayGeometry.KsMicCoord[i].wVerticalAngle;
                        _micArrayGeometry.KsMicCoord[i].wXCoord = micArrayGeometry.KsMicCoord[i].wXCoord;
                        _micArrayGeometry.KsMicCoord[i].wYCoord = micArrayGeometry.KsMicCoord[i].wYCoord;
                        _micArrayGeometry.KsMicCoord[i].wZCoord = micArrayGeometry.KsMicCoord[i].wZCoord;
                    }
                    _micArrayGeometry.usFrequencyBandHi = micArrayGeometry.usFrequencyBandHi;
                    _micArrayGeometry.usFrequencyBandLo = micArrayGeometry.usFrequencyBandLo;
                    _micArrayGeometry.usMicArrayType = micArrayGeometry.usMicArrayType;
                    // The reported count is written back even when it is larger than the number of
                    // entries copied.
                    _micArrayGeometry.usNumberOfMicrophones = micArrayGeometry.usNumberOfMicrophones;
                    _micArrayGeometry.usVersion = micArrayGeometry.usVersion;
                    _micArrayGeometry.wHorizontalAngleBegin = micArrayGeometry.wHorizontalAngleBegin;
                    _micArrayGeometry.wHorizontalAngleEnd = micArrayGeometry.wHorizontalAngleEnd;
                    _micArrayGeometry.wVerticalAngleBegin = micArrayGeometry.wVerticalAngleBegin;
                    _micArrayGeometry.wVerticalAngleEnd = micArrayGeometry.wVerticalAngleEnd;

                }
            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage("An error occurred while trying to retrieve KS mic array.\n" + e.Message, EventLogEntryType.Error);
                throw;
            }
            return result;
        }


        /// <summary>
        /// Builds and starts a KS stream under m_syncCalls. It loads the pipeline, retrying once
        /// after a one-second pause; sends PP configuration when the stream is preprocessed and
        /// uses the DLL; creates the stream; applies registry configuration for modes other than
        /// level 1; and then starts the stream. Any failure is logged and rethrown.
        /// </summary>
        public void CreateKsStream(uint _pid, uint _micChannelsCount, uint _referenceChannelsCount, eIntcSpeechModeWrapper _mode, bool _preprocessed, uint _ksMicCoordArrayLen, string _deviceName, out bool _usesPpDll)
        {
            
            try{
                lock (m_syncCalls)
                {
                    _usesPpDll = false;

                    // Set for the whole creation and cleared in the finally block, so it is reset
                    // on success and on failure alike.
                    StreamAndNotificationReader.IgnorePpModuleEvent = true;

                    try
                    {
                        m_control.LoadKsPipeline(_micChannelsCount, _referenceChannelsCount, _mode, _preprocessed, _ksMicCoordArrayLen, ref _usesPpDll);
                    }
                    catch (Exception e)
                    {
                        IntelEventLogger.Instance.LogMessage("An error occurred while trying to create KS stream.\n" + e.Message + "\nNow retrying stream creation...", EventLogEntryType.Warning);
                        System.Threading.Thread.Sleep(1000);
                        // The retry is not wrapped, so a second failure goes to the outer catch
                        // and is rethrown.
                        m_control.LoadKsPipeline(_micChannelsCount, _referenceChannelsCount, _mode, _preprocessed, _ksMicCoordArrayLen, ref _usesPpDll);
                    }

                    if (_preprocessed && _usesPpDll)
                    {
                        // PP configuration problems are only logged as warnings; stream creation
                        // continues.
                        try
                        {
                            string ppBlobPath = "", ppDllPath = "", ppServicePath = "";

                            WOVRegistryControler.GetPpDllConfigurationOptions(ref ppBlobPath, ref ppDllPath, ref ppServicePath);

                            // An empty path from the registry means that item is not configured,
                            // so it is skipped.
                            if (ppBlobPath != "")
                            {
                                m_control.SetPpConfigurationBlobPath(ppBlobPath, ppDllPath);
                            }

                            if (ppServicePath != "")
                            {
                                StreamAndNotificationReader.Instance.AddPpDllEvent(ppServicePath);
                            }
                        }
                        catch (Exception e)
                        {
                            IntelEventLogger.Instance.LogMessage("An error occurred while trying to send the configuration blob to the PP module.\n" + e.Message, EventLogEntryType.Warning);
                        }
                    }

                    IntelEventLogger.Instance.LogMessage("Now creating (" + ((_preprocessed ? "preprocessed" : "raw")) + ", mode: " + _mode + ", preprocessing: " + ((_usesPpDll) ? "DLL" : "FW") + ") stream on device " + _deviceName + "...", EventLogEntryType.Information);

                    m_control.CreateKsStream(_pid, _mode);

                    // If this is a LEVEL-2 stream, send it some configuration...
                    if (_mode != eIntcSpeechModeWrapper.SPEECH_MODE_LEVEL1)
                    {
                        IntelEventLogger.Instance.LogMessage("Now loading the stream configuration.", EventLogEntryType.Information);

                        IntelWovSetupConfiguration setupConfiguration = new IntelWovSetupConfiguration();
                        // Unlike Init, any non-success code stops stream configuration here.
                        if (WOVRegistryControler.GetRegistryOptions(ref setupConfiguration) != IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_SUCCESS)
                        {
                            throw new System.ApplicationException("Couldn't obtain registry settings!");
                        }

                        m_modelsControl.SetModelsPath(setupConfiguration.userModelsPath);

                        // Called while m_syncCalls is already held; the reentrant lock lets
                        // SetConfiguration take it again.
                        SetConfiguration(setupConfiguration, _deviceName);
                    }

                    IntelEventLogger.Instance.LogMessage("Starting stream...", EventLogEntryType.Information);
                    m_control.StartStream(_pid, _mode);

                    IntelEventLogger.Instance.LogMessage("Stream creation has finished.", EventLogEntryType.Information);
                }
            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage("An error occurred while trying to create KS stream.\n" + e.Message, EventLogEntryType.Error);
                throw;
            }
            finally
            {
                StreamAndNotificationReader.IgnorePpModuleEvent = false;
            }
        }


        /// <summary>
        /// Serializes the stop with the other driver calls; errors are logged and rethrown.
        /// </summary>
        public void StopKsStream(eIntcSpeechModeWrapper _mode, bool _minorDestroy)
        {
            try
            {
                lock (m_syncCalls)
                {
                    m_control.StopKsStream(_mode);
                }
            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage("An error occurred while trying to stop KS stream.\n" + e.Message, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the driver's raw handle; DeviceWatcherThread wraps it without taking ownership.
        /// </summary>
        public IntPtr  GetWovConfigWaitHandle()
        {
            return m_control.WovConfigWaitHandle();
        }

        public IntPtr  GetPpModuleWaitHandle()
        {
            return m_control.PpModuleWaitHandle();
        }

        /// <summary>
        /// Never throws: a driver exception is logged and reported as WOV_SETUP_ERROR_OTHER with
        /// the out value false.
        /// </summary>
        public IntcAudioTypes.eWoVSetupErrorCodes IsWOVEnabled(out bool _isWOVEnabled)
        {
            bool result = false;
            IntcAudioTypes.eWoVSetupErrorCodes errorCode = IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_SUCCESS;
            try
            {
                result = m_control.IsWOVEnabled();
            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error);
                result = false;
                errorCode = IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;
            }

            _isWOVEnabled = result;

            return errorCode;
        }

        /// <summary>
        /// Like IsWOVEnabled, it reports driver failures through the error code. The outs then hold
        /// whatever the locals contain, which is false and zero unless the wrapper assigned them
        /// before failing.
        /// </summary>
        public IntcAudioTypes.eWoVSetupErrorCodes GetDriverConfiguration(out bool _isWOVEnabled, out uint _maxDataBlobDataSize)
        {
            bool isWOVEnabled = false;
            uint maxDataBlobDataSize = 0;

            IntcAudioTypes.eWoVSetupErrorCodes errorCode = IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_SUCCESS;
            try
            {
                m_control.GetConfiguration(ref isWOVEnabled, ref maxDataBlobDataSize);
            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error);
                errorCode = IntcAudioTypes.eWoVSetupErrorCodes.WOV_SETUP_ERROR_OTHER;
            }

            _isWOVEnabled = isWOVEnabled;
            _maxDataBlobDataSize = maxDataBlobDataSize;

            return errorCode;
        }

        /// <summary>
        /// Errors are logged and swallowed, so a failed switch is not visible to the caller.
        /// </summary>
        public void SwitchLegacyOrDefault(bool _legacy)
        {
            try
            {
                lock (m_syncWoVAPIMode)
                {
                    m_control.SwitchLegacyOrDefault(_legacy);
                }
            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Returns false when the query fails, the same value as the default mode.
        /// </summary>
        public bool IsLegacyOrDefault()
        {
            bool isLegacy = false;
            try
            {
                lock (m_syncWoVAPIMode)
                {
                    isLegacy = m_control.IsLegacyOrDefault();
                }
            }
            catch (Exception e)
            {
                IntelEventLogger.Instance.LogMessage(e.Message, EventLogEntryType.Error);
            }
            return isLegacy;
        }

        /// <summary>
        /// Forwards directly to the models control without taking any lock.
        /// </summary>
        public void SetModelsPath(string modelsPath)
        {
            m_modelsControl.SetModelsPath(modelsPath);
        }

        /// <summary>
        /// Watches the script's directory, filtered to the script's file name. Handlers are
        /// attached and trust is granted before events are enabled, so no event can arrive while a
        /// handler is missing.
        /// </summary>
        private void InitializeScriptSecurityWatcher(string _scriptFilepath)
        {
            // Create a new FileSystemWatcher and set its properties.
            m_scriptSecurityWatcher = new FileSystemWatcher(Path.GetDirectoryName(_scriptFilepath), Path.GetFileName(_scriptFilepath));

            m_scriptSecurityWatcher.NotifyFilter = FilterFileChanges;

            // Add event handlers.
            m_scriptSecurityWatcher.Changed += new FileSystemEventHandler(OnChanged);
            m_scriptSecurityWatcher.Deleted += new FileSystemEventHandler(HandleDistrustEvent);
            m_scriptSecurityWatcher.Renamed += new RenamedEventHandler(HandleDistrustEvent);
            m_scriptSecurityWatcher.Created += new FileSystemEventHandler(HandleDistrustEvent);
            m_scriptSecurityWatcher.Error += new ErrorEventHandler(OnError);
            IsScriptTrusted = true;

            m_scriptSecurityWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A content change alone keeps trust. Trust is revoked only when the registry no longer
        /// gives a script path, or when reading it throws.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                string message = "Detected initialStartupCmd script change.";
                if (WOVRegistryControler.GetTheInitialStartupCmdScriptFilepath() == "")
                {
                    IsScriptTrusted = false;
                    StreamAndNotificationReader.Instance.CallScriptOnWup = false;
                    message += " Script can no longer be trusted.";
                }
                IntelEventLogger.Instance.LogMessage(message, EventLogEntryType.Information);
            }
            catch (Exception)
            {
                IsScriptTrusted = false;
                try
                {
                    StreamAndNotificationReader.Instance.CallScriptOnWup = false;
                }
                catch (Exception)
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Any create, delete or rename of the script revokes trust and stops the script call;
        /// errors while doing so are ignored.
        /// </summary>
        private void HandleDistrustEvent(object source, EventArgs e)
        {
            try
            {
                IsScriptTrusted = false;
                IntelEventLogger.Instance.LogMessage("Detected initialStartupCmd file change. Script can no longer be trusted.", EventLogEntryType.Information);
                StreamAndNotificationReader.Instance.CallScriptOnWup = false;
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// A watcher error means changes may have been missed, so trust is revoked the same way as
        /// for a distrust event.
        /// </summary>
        private void OnError(object source, ErrorEventArgs e)
        {
            try
            {
                IsScriptTrusted = false;
                IntelEventLogger.Instance.LogMessage("An error has occurred while watching initialStartupCmd file changes. Script can no longer be trusted. Error message:\n" + e.GetException().Message, EventLogEntryType.Error);
                StreamAndNotificationReader.Instance.CallScriptOnWup = false;
            }
            catch (Exception)
            {
                ;
            }
        }

    }
}
