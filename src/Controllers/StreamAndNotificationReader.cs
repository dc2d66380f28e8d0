using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Model;
using ModelsController.Model;
using IntelNativeWinAPI;

namespace MiteRia.Controllers
{
    /// <summary>
    /// This class is responsible for handling events coming from the control module
    /// and WOV audio stream. Upon received event it queries corresponding notification
    /// typed from the control module and then performs needed notification processing.
    /// </summary>
    public class StreamAndNotificationReader : IStreamAndNotificationReader, IDisposable
    {
        private enum AwaitedEvents
        {
            Exit = 0,             // When this event is set, the thread will be stopped.
            Control,              // When this event is set, the thread will handle control event notifications.
            EndpointMigration,    // When this event is set, user will receive an error notification.
            SessionEventChanged,  // When this event is set, the thread will register/unregister streaming session event.
            Wup                   // When this event is set, the thread will handle WOV event notifications.
        }

        private enum StreamState
        {
            Closed = 0,  // Initial state.
            Stopped = 1, // Created but not started.
            Started = 2  // Started after the Start call.
        }


        public event EventHandler StreamingStarted;
        public event EventHandler StreamingStoped;
        public event EventHandler<StreamingSession.DetectionData> OnKpDetectionEvent; // The event containing data about the KP that was detected.
        public event EventHandler<StreamingSession.BufferMetadata> OnPreprocessingDataReady;
        public event EventHandler<CalrinoAudioTypes.eAudioErrorCodes> OnErrorEvent;
        public event EventHandler<KsStatus> OnEndpointConfigurationMismatchEvent;

        #region Singleton
        private static volatile StreamAndNotificationReader m_instance; // Main thread of this instance will be blocked on wait event call for incoming events.
        private static object m_syncEventTypeObject = new object();
        private static object m_syncScriptStream = new object();
        private static object m_syncClientRemovalWithEvent = new object();
        // Stream mode used when a continuous listening has to be created.
        // This will only be in place until the first client registers itself.
        private const eCalrinoSpeechMode m_callScriptStreamMode = eCalrinoSpeechMode.IntelSpeechModeDingless;

        private static object m_syncObj = new object();
        private static bool m_isCreated = false;

        public static bool IsCreated
        {
            get
            {
                return m_isCreated;
            }
            // The setter is empty on purpose of the shown code: m_isCreated is changed only by the
            // factory methods and Dispose.
            protected set
            {
            }
        }


        public static StreamAndNotificationReader Instance
        {
            get
            {
                lock (m_syncObj)
                {
                    // Instance and CreateInstance share m_syncObj, so only one instance is ever
                    // built. Whichever call runs first decides whether the injected or the default
                    // dependencies are used.
                    if (m_instance == null)
                    {
                        m_instance = new StreamAndNotificationReader();
                        m_isCreated = true;
                    }
                    return m_instance;
                }
            }
        }

        public static void CreateInstance(IControl _control, IIntelListenerControl _listener)
        {
            lock (m_syncObj)
            {
                if (m_instance == null)
                {
                    m_instance = new StreamAndNotificationReader(_control, _listener);
                    m_isCreated = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// True if the thread that handles notification events is running.
        /// </summary>
        private volatile bool m_run;
        private volatile bool m_callScriptOnWuP; //Signals if the startup command script has to be called.
        private volatile bool m_scriptStreamCreated;
        /// <summary>
        /// True if startup command script has been called.
        /// False otherwise.
        /// </summary>
        private volatile bool m_dragonCalled;
        /// <summary>
        /// True if a client has called LCreateStream.
        /// </summary>
        private volatile bool m_clientRegistredForNotifications;

        /// <summary>
        /// Events awaited by the notification thread, keyed by their kind.
        /// </summary>
        private Dictionary<AwaitedEvents, EventWaitHandle> m_awaitedEventsDictionary;
        private volatile StreamState m_streamState;

        /// <summary>
        /// Path of the initial startup command script.
        /// </summary>
        private volatile string m_initialStatupCmdScriptPath = "";
        /// <summary>
        /// Stream performance values above this level signal a possible breakdown.
        /// </summary>
        private const double PerformanceWarningLevel = 50.0;

        public AutoResetEvent ExitEvent { get; } = new AutoResetEvent(false);
        internal AutoResetEvent EndpointMigrationErrorEvent { get; set; } = new AutoResetEvent(false);
        IControl m_control;

        private EventWaitHandle m_wovEvent;




        /// <summary>
        /// This class manages streams and notifications that come through those streams.
        /// </summary>
        private StreamAndNotificationReader(IControl _control = null, IIntelListenerControl _listener = null)
        {
            m_disposed = false;
            try
            {
                // Wup begins with a dummy event until a client registers. Control is added after
                // m_control is resolved, because its handle comes from the control module.
                m_awaitedEventsDictionary = new Dictionary<AwaitedEvents, EventWaitHandle>()
                {
                    [AwaitedEvents.Exit] = ExitEvent,
                    [AwaitedEvents.SessionEventChanged] = new AutoResetEvent(false),
                    [AwaitedEvents.Wup] = new AutoResetEvent(false),
                    [AwaitedEvents.EndpointMigration] = EndpointMigrationErrorEvent
                };

                // With no arguments, as the Instance property calls it, this falls back to the
                // shared Control and a new IntelListenerControl. CreateInstance lets tests or
                // callers supply their own.
                m_control = _control ?? Control.Instance;
                m_listener = _listener ?? new IntelListenerControl();

                // The wrapper takes over the native handle from the control module, so WaitAny can
                // treat the driver-status event like any other EventWaitHandle. The handle it
                // creates for itself is replaced here.
                EventWaitHandle controlWaitHandle = new EventWaitHandle(
                    false, EventResetMode.AutoReset)
                {
                    SafeWaitHandle = m_control.GetWovConfigWaitHandle().SafeWaitHandle
                };

                m_awaitedEventsDictionary.Add(AwaitedEvents.Control, controlWaitHandle);

                // From here on, a loss of microphone access destroys the stream and reports
                // AUDIO_ERROR_MICROPHONE_INACCESSIBLE through OnMicrophoneAccessChangedEvent.
                m_control.GetMicrophoneAccessVerifier().OnPermissionChanged += OnMicrophoneAccessChangedEvent;

                AudioServiceLogger.Instance.LogInfoMessage("Stream and notification reader module has been successfully initialized", ServiceLogComponentsMask.AudioService);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Stream and notification reader module initialization failed!\n{e.Message}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw;
            }
        }





        /// <summary>
        /// True if the user has manually called the feature.
        /// False otherwise.
        /// </summary>
        public bool HasUserCalled
        {
            get
            {
                return m_dragonCalled;
            }
            set
            {
                lock (m_syncEventTypeObject)
                {
                    m_dragonCalled = value;
                }
            }
        }

        /// <summary>
        /// When this property is set to true and the application is in always-on
        /// listening mode, the user is prompted with a dialog asking if he wants to
        /// run an associated initial startup command script.
        /// </summary>
        public bool CallScriptOnWup
        {
            get
            {
                return m_callScriptOnWuP;
            }
            set
            {
                lock (m_syncEventTypeObject)
                {
                    m_initialStatupCmdScriptPath = m_control.GetRegistryController().GetTheInitialStartupCmdScriptFilepath();
                    // The path is read again from the registry every time this is set. If the path
                    // is empty, the flag is forced to false whatever value was asked for, so a
                    // true value always comes with a script path.
                    if (m_initialStatupCmdScriptPath != "")
                        m_callScriptOnWuP = value;
                    else
                        m_callScriptOnWuP = false;
                }
            }
        }

        /// <summary>
        /// Notification setting indicating if this class is handling WOV notifications.
        /// </summary>
        private volatile bool m_areNotificationsEnabled;

        public bool AreNotificationsEnabled
        {
            get
            {
                return m_areNotificationsEnabled;
            }
            private set
            {
                lock (m_syncEventTypeObject)
                {
                    m_areNotificationsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Creates and activates a stream for a given mode, open the session notification event handle,
        /// gets a handle that notification service will use to signal WOV events for the current client
        /// using this instance of this class.
        /// </summary>
        /// <param name="_streamMode">The intended mode of spoken command usage.</param>
        /// <returns>
        /// eCalrinoErrorCodes.AUDIO_SUCCESS if the creation process is successful or a stream is already created,
        /// eCalrinoErrorCodes.AUDIO_ERROR_OTHER otherwise.
        /// </returns>
        public CalrinoAudioTypes.eAudioErrorCodes CreateStream(uint _channelsCount, eCalrinoSpeechMode _streamMode, bool _enablePreprocessing)
        {
            // If the user has disabled notifications, notifications can't be sent, so a creation
            // is forbidden except when the stream is being created by wov script streaming.
            if (_streamMode != eCalrinoSpeechMode.IntelSpeechModeAlwaysOn)
            {
                if (!AreNotificationsEnabled)
                    return CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED;
                if (m_scriptStreamCreated)
                {
                    try
                    {
                        AudioServiceLogger.Instance.LogInfoMessage("Client call detected. Disabling the initial startup command script...", ServiceLogComponentsMask.AudioService);
                        KillScriptStream();
                    }
                    catch (Exception)
                    {
                        AudioServiceLogger.Instance.LogMessage("An error occurred while disablingthe initial startup command script thread!", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                        return CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_OTHER;
                    }
                }
            }

            CalrinoAudioTypes.eAudioErrorCodes res = CalrinoAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS;
            // CreateStream does nothing unless the stream is Closed. A second call returns
            // AUDIO_SUCCESS without changing the mode, channel count or preprocessing of the
            // stream that already exists.
            if (m_streamState == StreamState.Closed)
            {
                try
                {
                    // Every listener call is keyed by this service's process id, so the service as
                    // a whole holds at most one listener stream.
                    m_listener.LCreateStream(
                            (uint)Process.GetCurrentProcess().Id,
                            String.Empty, // This is UWP specific.
                            String.Empty, // This is UWP specific.
                            _channelsCount,
                            _streamMode,
                            _enablePreprocessing);
                    SafeWaitHandle handle = m_listener.LWaitHandle((uint)Process.GetCurrentProcess().Id).SafeWaitHandle;
                    m_wovEvent = new EventWaitHandle(false, EventResetMode.AutoReset)
                    {
                        SafeWaitHandle = handle
                    };


                    m_clientRegistredForNotifications = true;
                    // Set only after m_wovEvent is assigned. The thread checks both the flag and
                    // the handle when it wakes, so this order lets it pick up the new handle.
                    m_awaitedEventsDictionary[AwaitedEvents.SessionEventChanged].Set(); //Notify main thread to change session event set.
                    m_streamState = StreamState.Stopped;
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogMessage("Failed to create listener module stream! Inner message: " + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    res = CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_OTHER;

                    try
                    {
                        // Rollback in case LCreateStream succeeded but getting the wait handle
                        // failed. The state stays Closed either way.
                        m_listener.LDestroyStream((uint)Process.GetCurrentProcess().Id);
                    }
                    catch (Exception e2)
                    {
                        AudioServiceLogger.Instance.LogMessage("Stream creation rollback failed! Inner message: " + e2.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    }
                }
            }
            else
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Listener module stream already created.", ServiceLogComponentsMask.AudioService);
            }

            return res;
        }

        /// <summary>
        /// Starts the audio stream receiving flow.
        /// </summary>
        /// <returns>
        /// eCalrinoErrorCodes.AUDIO_SUCCESS if the  process is successful or the stream is already started.
        /// eCalrinoErrorCodes.AUDIO_ERROR_OTHER otherwise.
        /// </returns>
        public CalrinoAudioTypes.eAudioErrorCodes Start()
        {
            CalrinoAudioTypes.eAudioErrorCodes res = CalrinoAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS;
            if (m_streamState == StreamState.Stopped)
            {
                try
                {
                    m_listener.LStart((uint)Process.GetCurrentProcess().Id);
                    // Raised before the state changes to Started. If a handler throws, the state
                    // stays Stopped and AUDIO_ERROR_OTHER is returned, even though LStart has
                    // already run.
                    StreamingStarted?.Invoke(this, EventArgs.Empty);
                    m_streamState = StreamState.Started;
                    AudioServiceLogger.Instance.LogInfoMessage("Listener module stream started.", ServiceLogComponentsMask.AudioService);
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogMessage("Listener module couldn't start the stream! Inner message: " + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    res = CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_OTHER;
                }
            }
            else
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Listener module stream not created or already started.", ServiceLogComponentsMask.AudioService);
            }

            return res;
        }

        /// <summary>
        /// Stops an audio stream for a currently registerd client. If the stream is not started
        /// this method does nothing and reports success.
        /// </summary>
        /// <returns>
        /// eCalrinoErrorCodes.AUDIO_SUCCESS if the  process is successful,
        /// eCalrinoErrorCodes.AUDIO_ERROR_OTHER otherwise.
        /// </returns>
        public CalrinoAudioTypes.eAudioErrorCodes StopStream()
        {
            CalrinoAudioTypes.eAudioErrorCodes res = CalrinoAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS;
            if (m_streamState == StreamState.Started)
            {
                try
                {
                    // Every preprocessing subscriber is removed on stop. Clients must subscribe
                    // again after the next Start to keep receiving buffer metadata.
                    if (OnPreprocessingDataReady != null)
                    {
                        foreach (EventHandler<StreamingSession.BufferMetadata> invocation in OnPreprocessingDataReady.GetInvocationList())
                        {
                            OnPreprocessingDataReady -= invocation;
                        }
                    }
                    // StreamingStoped is invoked with a null check, so it does not throw if there
                    // are no subscribers. Start does the same with StreamingStarted.
                    StreamingStoped?.Invoke(this, EventArgs.Empty);
                    m_listener.LStop((uint)Process.GetCurrentProcess().Id);
                    m_streamState = StreamState.Stopped;
                    AudioServiceLogger.Instance.LogInfoMessage("Listener module stream stopped.", ServiceLogComponentsMask.AudioService);
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogMessage("Listener module couldn't stop the stream! Inner message: " + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    res = CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_OTHER;
                }
            }
            else
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Listener module stream already stopped.", ServiceLogComponentsMask.AudioService);
            }

            return res;
        }

        /// <summary>
        /// Destroys a stream for the currently registered client.
        /// </summary>
        public void CloseFileHandle()
        {
            try
            {
                if (m_streamState != StreamState.Closed)
                {
                    m_clientRegistredForNotifications = false;
                    // Signalled before the stream is stopped and destroyed, so the thread moves
                    // the Wup slot to a dummy handle. It then no longer reacts to a handle that
                    // belongs to the closing stream.
                    m_awaitedEventsDictionary[AwaitedEvents.SessionEventChanged].Set(); //Notify main thread to change session event set.
                    // The client's handle is dropped here. Even if the session signal is missed, a
                    // later re-registration will never reuse a handle that belonged to a destroyed
                    // stream.
                    m_wovEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

                    if (m_streamState == StreamState.Started)
                        StopStream();

                    // The state is set to Closed before LDestroyStream. If the destroy throws, the
                    // object is still treated as closed and the exception is passed on to the
                    // caller.
                    m_streamState = StreamState.Closed;
                    m_listener.LDestroyStream((uint)Process.GetCurrentProcess().Id);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("Listener module couldn't destroy the stream! Inner message: " + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw;
            }

        }

        /// <summary>
        /// Enables/disables WOV notifications for the events WUP, StreamDataReady and Ignore.
        /// </summary>
        /// <param name="_enable">True to enable notifications, false otherwise.</param>
        public void SetWOVNotifications(bool _enable)
        {
            // Does nothing when the value is unchanged, so a repeated disable never destroys the
            // stream twice or signals the error twice.
            if (_enable == AreNotificationsEnabled)
                return;
            if (_enable == false)
            {

                // The flag is cleared before the stream is destroyed. A Wup event already in
                // flight is then passed through silently instead of notifying clients.
                AreNotificationsEnabled = false;
                if (m_streamState != StreamState.Closed)
                {
                    // A full destroy: the KS stream is stopped and the listener stream closed.
                    // Clients then receive AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED.
                    DestroyStream(false);
                    SignalError(CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED);
                    AudioServiceLogger.Instance.LogInfoMessage("Setting event...", ServiceLogComponentsMask.AudioService);
                }

                AudioServiceLogger.Instance.LogInfoMessage("Disabling WOV notifications.", ServiceLogComponentsMask.AudioService);
            }
            else
            {
                AreNotificationsEnabled = true;
                AudioServiceLogger.Instance.LogInfoMessage("Enabling WOV notifications.", ServiceLogComponentsMask.AudioService);
            }
        }

        /// <summary>
        /// Function that handles incoming events. This is the main function of the thread.
        /// </summary>
        public void ThreadRun()
        {
            m_run = true;
            AudioServiceLogger.Instance.LogInfoMessage("Stream and notification reader thread is now running.", ServiceLogComponentsMask.AudioService);

            // Awaited events are ordered:
            // ExitEvent
            // Control event wait handle
            // Endpoint migration error event
            // SessionEventChanged event - On client registration or removal, e.g. CreateStream call or stream Destroy.
            // Module wait handle - Wait handle created by the module for WOV events, which is changed on server restart.
            WaitHandle[] awaitedEventsArray = GetAwaitedEvents();

            while (m_run)
            {
                try
                {
                    // WaitAny returns the lowest index among signalled handles. When several are
                    // set at once, Exit wins over Control, Control over EndpointMigration, and so
                    // on, and Wup is served last.
                    var waitRes = (AwaitedEvents)WaitHandle.WaitAny(awaitedEventsArray);

                    switch (waitRes)
                    {
                        case AwaitedEvents.Exit:
                            HandleExitEvent();
                            break;
                        case AwaitedEvents.Control:
                            // A false return from HandleControlEvent ends the loop. This happens
                            // when the device could not be reactivated, and the thread then exits
                            // without an Exit event.
                            m_run = HandleControlEvent();
                            break;
                        case AwaitedEvents.EndpointMigration:
                            HandleEndpointMigrationErrorEvent();
                            break;
                        case AwaitedEvents.SessionEventChanged:
                            if (m_clientRegistredForNotifications && m_wovEvent != null)
                            {
                                AudioServiceLogger.Instance.LogInfoMessage("Streaming session event registered.", ServiceLogComponentsMask.AudioService);
                                // The client's Wup handle is swapped in only on this thread.
                                // CreateStream and CloseFileHandle just set the flag and signal,
                                // so the handle array is only ever changed by the thread that
                                // waits on it.
                                m_awaitedEventsDictionary[AwaitedEvents.Wup] = m_wovEvent;
                            }
                            else
                            {
                                AudioServiceLogger.Instance.LogInfoMessage("Streaming session event uregistered.", ServiceLogComponentsMask.AudioService);
                                // A fresh, never-signalled event keeps slot 4 filled. Without a
                                // handle there the array would shift, and the index-to-enum cast
                                // would be wrong.
                                m_awaitedEventsDictionary[AwaitedEvents.Wup] = new EventWaitHandle(false, EventResetMode.AutoReset);
                            }

                            // WaitAny works on a snapshot array, so replacing the dictionary entry
                            // alone changes nothing. The array must be rebuilt here or the loop
                            // keeps waiting on the old Wup handle.
                            awaitedEventsArray = GetAwaitedEvents();
                            break;
                        case AwaitedEvents.Wup:
                            HandleWovEvent();
                            break;
                        default:
                            AudioServiceLogger.Instance.LogWarningMessage(String.Format("Unexpected event id: {0}.", waitRes), ServiceLogComponentsMask.AudioService);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Errors do not end the loop. Clients get AUDIO_ERROR_OTHER, and the wait
                    // resumes on the next iteration with the same handle array.
                    ThreadLogErrorAndDie(e.ToString());
                }
            }

            AudioServiceLogger.Instance.LogInfoMessage("Stream and notification reader thread stopped.", ServiceLogComponentsMask.AudioService);
        }

        /// <summary>
        /// Tries creating a WoV stream.
        /// </summary>
        public void TryWoVScriptStreamCreationOnDemand()
        {
            lock (m_syncScriptStream)
            {
                if (!m_scriptStreamCreated)
                {
                    KsStatus ksStatus = new KsStatus();
                    // GetKsStatus returning false means the device is inactive. Nothing is created
                    // and no error reaches the caller.
                    if (!m_control.GetKsStatus(ksStatus))
                    {
                        AudioServiceLogger.Instance.LogWarningMessage("Device is not active; cannot start script stream.", ServiceLogComponentsMask.AudioService);
                        return;
                    }
                    if (ksStatus.AreNotificationsEnabled)
                    {
                        CreateWovScriptStream(ksStatus);
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogWarningMessage("Notifications are not enabled; cannot start script stream.", ServiceLogComponentsMask.AudioService);
                    }
                }
                else
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Another script stream is running; request rejected.", ServiceLogComponentsMask.AudioService);
                }
            }
        }


        /// <summary>
        /// Tries terminating a WoV stream.
        /// </summary>
        public void TryWoVScriptStreamKill()
        {
            lock (m_syncScriptStream)
            {
                if (m_scriptStreamCreated)
                {
                    KillScriptStream();
                }
            }
        }

        public void CreateWovScriptStream(KsStatus _ksStatus)
        {
            // Does nothing unless CallScriptOnWup was set while a script path existed.
            if (m_callScriptOnWuP)
            {
                if (m_streamState != StreamState.Closed)
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Another streaming session is in progress; ignoring script stream.", ServiceLogComponentsMask.AudioService);
                    return;
                }
                AudioServiceLogger.Instance.LogInfoMessage("Now starting initial stream...", ServiceLogComponentsMask.AudioService);
                // One channel in dingless mode without preprocessing. This matches
                // m_callScriptStreamMode, and the mode is not always-on, so notifications must
                // already be enabled.
                CalrinoAudioTypes.eAudioErrorCodes res = CreateStream(1, eCalrinoSpeechMode.IntelSpeechModeDingless, false);
                if (res == CalrinoAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS)
                {
                    m_control.CreateKsStream((uint)Process.GetCurrentProcess().Id, _ksStatus, eCalrinoSpeechMode.IntelSpeechModeDingless, false, out bool res2);
                    AudioServiceLogger.Instance.LogInfoMessage("Now starting to listen for the key phrase.", ServiceLogComponentsMask.AudioService);
                    // Set after the KS stream is created. A client CreateStream call will now
                    // destroy this stream before creating its own.
                    m_scriptStreamCreated = true;
                }
                else
                {
                    AudioServiceLogger.Instance.LogMessage("An error has occurred while trying to create initial stream! Code: " + res, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    // A failed script stream turns notifications off and then throws, so the
                    // caller has to handle the exception.
                    SetWOVNotifications(false);
                    throw new Exception("Stream creation error!");
                }
            }
        }

        public void ResetStreamNotifications()
        {
            m_listener.LReset((uint)Process.GetCurrentProcess().Id);
        }

        private bool m_disposed;
        private IIntelListenerControl m_listener;

        public void DestroyStream(bool _minorDestroy)
        {
            // A separate lock keeps microphone-privacy callbacks, notification disabling and
            // script-stream teardown from destroying the stream at the same time.
            lock (m_syncClientRemovalWithEvent)
            {
                try
                {
                    // The KS stream is stopped even for a minor destroy. Only a full destroy
                    // (_minorDestroy false) also closes the listener stream.
                    m_control.StopKsStream();
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogMessage("An error has occurred while stopping the stream! Inner message:\n" + e, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    throw;
                }

                if (!_minorDestroy)
                {
                    try
                    {
                        CloseFileHandle();
                    }
                    catch (Exception)
                    {
                        AudioServiceLogger.Instance.LogMessage("An error has occurred while closing the stream!", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                        throw;
                    }
                }
            }
        }

        public void SignalEndpointConfigurationMismatch(KsStatus _deviceConfiguration)
        {
            OnEndpointConfigurationMismatchEvent?.Invoke(this, _deviceConfiguration);
        }

        #region Disposal
        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool _disposing) executes in two distinct scenarios.
        // If _disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If _disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool _disposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_disposed)
            {
                // CloseFileHandle is called on the finalizer path as well and can throw. It uses
                // m_listener, so it must run before the reference below is cleared.
                CloseFileHandle();
                if (_disposing)
                {
                    foreach (EventWaitHandle eventHandle in m_awaitedEventsDictionary.Values)
                    {
                        // The Control entry wraps the control module's own handle, which it still owns.
                        if (eventHandle != m_awaitedEventsDictionary[AwaitedEvents.Control])
                            eventHandle?.Close();
                    }
                    m_isCreated = false;
                }

                if (m_listener != null)
                {
                    m_listener = null;
                }

                // Note disposing has been done.
                m_disposed = true;
                // Clearing the singleton lets the next Instance call build a new reader. This
                // instance must not be used afterwards.
                m_instance = null;
            }
        }
        #endregion

        #region Internals

        /// <summary>
        /// Handles the WOV notification by reading the data from the next pipe packet.
        /// </summary>
        private void ProcessData()
        {
            // The performance value reported by the listener is logged when it goes above
            // PerformanceWarningLevel, which is 50.0. With 72.5 a warning is written; with 50.0 it
            // is not.
            m_listener.LRead((uint)Process.GetCurrentProcess().Id, out double performance);

            if (performance > PerformanceWarningLevel)
            {
                AudioServiceLogger.Instance.LogWarningMessage(String.Format("Streaming performance is dangerously high: {0}", performance), ServiceLogComponentsMask.AudioService);
            }
        }


        /// <summary>
        /// Stops the thread and signal unexpected errors.
        /// </summary>
        /// <param name="_message">Unexpected error description.</param>
        private void ThreadLogErrorAndDie(string _message)
        {
            // This does not stop the loop, despite its name. It only logs and signals
            // AUDIO_ERROR_OTHER to clients, under the same lock as the notification settings.
            lock (m_syncEventTypeObject)
            {
                AudioServiceLogger.Instance.LogMessage("An error has occurred while processing notifications!\n" + _message + "\nNotifications will now stop.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                SignalError(CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_OTHER);
            }
        }

        /// <summary>
        /// Closes the script stream.
        /// </summary>
        private void KillScriptStream()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Closing script associated stream...", ServiceLogComponentsMask.AudioService);
            DestroyStream(false);

            // Cleared after DestroyStream. If the destroy throws, the flag stays true and a later
            // client CreateStream will try to kill the stream again.
            m_scriptStreamCreated = false;
            // Lets the script be run again on the next script stream.
            HasUserCalled = false; // For Dragon speech handling.
        }


        /// <summary>
        /// Handels WoV notifications.
        /// </summary>
        private void HandleWovEvent()
        {
            MiteRia.DataTypes.eCalrinoEventNotificationType eventType = MiteRia.DataTypes.eCalrinoEventNotificationType.Error;
            // If LQueryNotif does not fill eventType, Error is left in it, which ends up in the
            // default branch.
            m_listener.LQueryNotif((uint)Process.GetCurrentProcess().Id, out eventType);
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Event type: {0}", eventType), ServiceLogComponentsMask.AudioService);

            switch (eventType)
            {
                case MiteRia.DataTypes.eCalrinoEventNotificationType.Wup:
                    // If notifications are enabled the user is listening, otherwise we
                    // are either in a slient always-on mode or the notification has been disabled
                    // mid streaming so the current data have to be passed through silently.
                    if (AreNotificationsEnabled)
                    {
                        lock (m_syncEventTypeObject)
                        {
                            // The script runs at most once per script stream. HasUserCalled is set
                            // to the wrapper's result, or to true if it throws, and
                            // KillScriptStream clears it again.
                            if (CallScriptOnWup && m_control.IsScriptTrusted && !HasUserCalled)
                            {
                                AudioServiceLogger.Instance.LogInfoMessage("Now starting the initial startup script.", ServiceLogComponentsMask.AudioService);
                                try
                                {
                                    AudioServiceLogger.Instance.LogInfoMessage("Calling initial startup script...", ServiceLogComponentsMask.AudioService);
                                    HasUserCalled = NativeCallProcessAsUser.CallProcessAsUserWrapper(m_initialStatupCmdScriptPath);
                                }
                                catch (Exception e)
                                {
                                    // Set to true on failure as well, so a failing script is not
                                    // started again on every later wake-up while the stream is
                                    // still running.
                                    HasUserCalled = true;
                                    AudioServiceLogger.Instance.LogMessage("Couldn't start the initial startup script.\n" + e.Message,
                                        EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                                }
                                try
                                {
                                    // The script stream is always torn down after an attempt.
                                    // Because it has already been destroyed, the client signalling
                                    // below finds no registered client.
                                    KillScriptStream();
                                }
                                catch (Exception e)
                                {
                                    AudioServiceLogger.Instance.LogMessage("An error has occurred while closing the stream.\n" + e.Message,
                                        EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                                }
                            }
                            else
                            {
                                // Outcomment this if reads are done in other thread.
                                if (eCalrinoSpeechMode.IntelSpeechModeDetection == m_control.WovStartupData.SpeechMode)
                                {
                                    m_control.RunStream();
                                }

                                // If creation is successful (shouldn't go wrong since we were able to query the event type)
                                // continue handling the WOV notification.
                                try
                                {
                                    m_listener.LOpenStream((uint)Process.GetCurrentProcess().Id);
                                    StreamingStarted?.Invoke(this, EventArgs.Empty);
                                }
                                catch (Exception e)
                                {
                                    AudioServiceLogger.Instance.LogMessage($"Failed to open stream:\n{e}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                                    SignalError(CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_STREAM_SESSION_NOT_STARTED);
                                    m_listener.LStop((uint)Process.GetCurrentProcess().Id);
                                    m_listener.LReset((uint)Process.GetCurrentProcess().Id);
                                    // The return skips statistics and client signalling, and the
                                    // stream is left stopped and reset until a client starts it
                                    // again.
                                    return;
                                }
                            }
                            AudioServiceLogger.Instance.LogInfoMessage("WoV notification has been handled.", ServiceLogComponentsMask.AudioService);
                        }
                        // Client signalling happens outside the settings lock, so client handlers
                        // cannot block a change to the settings.
                        if (m_clientRegistredForNotifications)
                        {
                            SignalKpDetectionEvent();
                            SignalPreprocessingDataReady();
                        }

                        m_control.ReadStatistics();
                    }
                    break;
                case eCalrinoEventNotificationType.StreamDataReady:
                    // Data-ready events are read only while a client is registered. Otherwise the
                    // event is left unread.
                    if (m_clientRegistredForNotifications)
                    {
                        ProcessData();
                        SignalPreprocessingDataReady();
                    }
                    break;
                case eCalrinoEventNotificationType.Ignore:
                    break;
                default:
                    // Unknown types, including the default Error, only signal AUDIO_ERROR_OTHER.
                    // The loop keeps running.
                    ThreadLogErrorAndDie("Unexpected notification type!");
                    break;
            }
        }

        /// <summary>
        /// Handles the ExitEvent.
        /// </summary>
        private void HandleExitEvent()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Now closing the main listener thread.", ServiceLogComponentsMask.AudioService);
            // Notifications are disabled before the loop stops, so any open stream is destroyed
            // and clients are told before the thread ends.
            SetWOVNotifications(false);
            m_run = false;
        }

        /// <summary>
        /// Handles the control event.
        /// </summary>
        private bool HandleControlEvent()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Received driver status changed notification.", ServiceLogComponentsMask.AudioService);
            // Read config
            KsStatus driverConfig = new KsStatus();
            try
            {
                if (!m_control.GetKsStatus(driverConfig))
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Device is not active. Activating...", ServiceLogComponentsMask.AudioService);
                    if (!m_control.InitializeKsControl())
                    {
                        AudioServiceLogger.Instance.LogMessage("Device supporting WoV is disabled!\nPlease re-enable WOV device.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                        m_control.DisableWOVfeature();
                        SetWOVNotifications(false);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("Driver connection lost while processing the control event!\n" +
                    "Please re-enable WOV notifications in order to establish new connection. Inner message: " + e.Message,
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                m_control.DisableWOVfeature();
                SetWOVNotifications(false);
                throw;
            }

            // Handle changes
            if (AreNotificationsEnabled != driverConfig.AreNotificationsEnabled)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Applying driver configuration changes.", ServiceLogComponentsMask.AudioService);
                SetWOVNotifications(driverConfig.AreNotificationsEnabled);
            }

            return true;
        }
        private void HandleEndpointMigrationErrorEvent()
        {
            AudioServiceLogger.Instance.LogMessage("Error during endpoint migration.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            // The KS stream is stopped only when WoV is armed. The listener stream stays open, and
            // clients get AUDIO_ERROR_ENDPOINT_MIGRATION.
            if (m_control.IsWovArmed)
                m_control.StopKsStream();
            SignalError(CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_ENDPOINT_MIGRATION);
        }

        private void OnMicrophoneAccessChangedEvent(object _sender, bool _accessible)
        {
            if (!_accessible)
            {
                AudioServiceLogger.Instance.LogMessage("Microphone privacy policy changed. Microphone no longer accessible.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                DestroyStream(false);
                SignalError(CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_MICROPHONE_INACCESSIBLE);
            }
        }

        private void SignalKpDetectionEvent()
        {
            // Access is checked again on each detection. If the microphone was blocked without a
            // callback arriving, the stream is destroyed here instead of sending detection data.
            if (!m_control.GetMicrophoneAccessVerifier().GetMicrophoneAccessibility())
            {
                OnMicrophoneAccessChangedEvent(this, false);
                return;
            }
            if (OnKpDetectionEvent != null)
            {

                AudioServiceLogger.Instance.LogInfoMessage("Notifying clients about WoV.", ServiceLogComponentsMask.AudioService);

                StreamingSession.DetectionData data;
                m_listener.LGetDetectionData((uint)Process.GetCurrentProcess().Id, out data);
                AudioServiceLogger.Instance.LogVerboseMessage(data.ToString(), ServiceLogComponentsMask.AudioService);

                OnKpDetectionEvent(this, data);
            }
        }

        private void SignalPreprocessingDataReady()
        {
            if (OnPreprocessingDataReady != null)
            {
                StreamingSession.BufferMetadata bufferMetadata;
                m_listener.LGetBufferMetadata((uint)Process.GetCurrentProcess().Id, out bufferMetadata);
                // The listener is queried only when there are subscribers. The null-conditional
                // guards against the last one unsubscribing between the check and the call.
                OnPreprocessingDataReady?.Invoke(this, bufferMetadata);
            }
        }


        /// <summary>
        /// Signals an error to registered clients.
        /// </summary>
        private void SignalError(CalrinoAudioTypes.eAudioErrorCodes _errorCode)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Signaling error to registered clients: {0}.", _errorCode), ServiceLogComponentsMask.AudioService);
            OnErrorEvent?.Invoke(this, _errorCode);
        }

        /// <summary>
        /// Given member map enumerator that contains EventWaitHandle objects in an enumerable array.
        /// </summary>
        /// <returns>EventWaitHandle array</returns>
        private WaitHandle[] GetAwaitedEvents()
        {
            // The array index returned by WaitHandle.WaitAny is cast straight to AwaitedEvents, so
            // the handles must stay sorted by enum value. Exit = 0, Control = 1, EndpointMigration
            // = 2, SessionEventChanged = 3, Wup = 4. Adding an entry means giving it an enum value
            // in the place it should be waited on.
            WaitHandle[] awaitedEventsArray = m_awaitedEventsDictionary.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToArray();
            return awaitedEventsArray;
        }
        #endregion
    }
}
