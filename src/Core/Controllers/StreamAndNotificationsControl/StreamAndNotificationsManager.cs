/*
 * Owns one listener stream and a background reader thread. The thread waits on its own exit event
 * and on the notification reader's ready event. Driver notifications are read on that thread and
 * forwarded to OnDriverNotification subscribers. The stream moves from Closed to Stopped in
 * CreateStream and to Started in StartStream, then back through StopStream and DestroyStream.
 * Every public operation and every event handler takes m_lock, so state changes and subscriber
 * callbacks never interleave. When the exit event fires, from Dispose or after too many
 * exceptions, the thread destroys any open stream, reports AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED
 * to clients and ends its loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MiteRia.Controllers.StreamAndNotifications;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.OedNotifications;
using CalrinoAudioTypes;

namespace MiteRia.Core.Controllers.StreamAndNotificationsControl
{
    public sealed class StreamAndNotificationsManager : ICoreStreamAndNotificationsManager
    {
        /// <summary>
        /// The values double as indices into the wait array, which GetAwaitedEvents sorts by key.
        /// WaitAny reports the lowest signaled index, so Exit at 0 wins when both handles are
        /// signaled.
        /// </summary>
        private enum AwaitedEvents
        {
            Exit = 0,
            Driver,
        }

        /// <summary>
        /// Closed means no stream exists, Stopped means it is created and configured but not
        /// streaming, and Started means the stream reader is running.
        /// </summary>
        public enum StreamState
        {
            Closed = 0,
            Stopped,
            Started
        }

        #region Members

        private Thread m_readerThread;
        /// <summary>
        /// Volatile because the reader thread reads and writes the state, as do callers on other
        /// threads.
        /// </summary>
        private volatile StreamState m_streamState;
        private volatile bool m_disposed;
        /// <summary>
        /// Set true when ThreadRun begins and cleared only in HandleExitEvent; the loop ends when
        /// it becomes false.
        /// </summary>
        private volatile bool m_run;

        /// <summary>
        /// Maps each awaited event to its handle. Dispose later disposes every handle in it,
        /// including the one taken from the notification reader.
        /// </summary>
        private Dictionary<AwaitedEvents, EventWaitHandle> m_awaitedEventsDictionary;

        // Protects shared resources. Scope the locks only to required sections to avoid performance hits.
        private readonly object m_readerThreadLock = new object();
        /// <summary>
        /// Monitor locks are reentrant, so DestroyStream can call StopStream, and HandleExitEvent
        /// can call DestroyStream and SignalError, while already holding this lock.
        /// </summary>
        private readonly object m_lock = new object();

        private readonly IWovNotificationReader m_notificationReader;
        private readonly IStreamReader          m_streamReader;

        #endregion

        #region Constructor, Destructor, Disposer

        /// <summary>
        /// The reader thread starts here, so it runs for the whole life of the object until
        /// Dispose. Any exception during setup is logged and rethrown to the caller.
        /// </summary>
        public StreamAndNotificationsManager(IWovNotificationReader _notificationReader, IStreamReader _streamReader)
        {
            m_disposed = false;

            try
            {
                m_notificationReader = _notificationReader;
                m_streamReader = _streamReader;

                // m_exitEvent comes from a field initializer, which runs before this constructor
                // body, so the Exit entry is never null here.
                m_awaitedEventsDictionary = new Dictionary<AwaitedEvents, EventWaitHandle>
                {
                    { AwaitedEvents.Exit, m_exitEvent },
                    { AwaitedEvents.Driver, m_notificationReader.GetNotificationReadyEvent() }
                };

                StartThread();
                AudioServiceLogger.Instance.LogInfoMessage("Stream and notification reader module has been successfully initialized", ServiceLogComponentsMask.SNReaders);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Stream and notification reader module initialization failed!" + "\n" + e.ToString(), ServiceLogComponentsMask.SNReaders);
                throw;
            }
        }

        /// <summary>
        /// The thread is stopped first so that the exit handler can close any open stream before
        /// the wait handles are disposed. Later calls do nothing because of m_disposed.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed == false)
            {
                StopThread();

                foreach(var eventHandle in m_awaitedEventsDictionary.Values)
                {
                    eventHandle?.Dispose();
                }

                m_disposed = true;
            }
        }

        #endregion

        #region Methods

        public void ResetStreamNotifications()
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Resetting notifications.", ServiceLogComponentsMask.SNReaders);

                m_notificationReader.ResetNotifications();
            }
        }

        /// <summary>
        /// Subscribers run while m_lock is held. A handler may call back into this object on the
        /// same thread, but another thread doing so will block until the handler returns.
        /// </summary>
        public void SignalError(eAudioErrorCodes _errorCode)
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Signaling error to registered clients: {0}.", _errorCode), ServiceLogComponentsMask.SNReaders);

                OnErrorEvent?.Invoke(this, _errorCode);
            }
        }

        public void SignalDefaultEndpointDeviceChanged(KsStatus _deviceConfiguration)
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Signaling default device changed event.", ServiceLogComponentsMask.SNReaders);
                OnDefaultEndpointDeviceChanged?.Invoke(this, _deviceConfiguration);
            }
        }

        #region Stream

        /// <summary>
        /// The thread field and the IsAlive check are read under their own lock, so callers see the
        /// thread as it was last assigned. The result is false if the thread was never created.
        /// </summary>
        public  bool IsReaderThreadAlive
        {
            get
            {
                lock (m_readerThreadLock)
                {
                    return (m_readerThread != null) ? m_readerThread.IsAlive : false;
                }
            }
        }

        /// <summary>
        /// A Closed stream is configured and moves to Stopped. A stream that already exists is left
        /// untouched and still reports success. A dead reader thread returns
        /// AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED before any configuration is attempted.
        /// </summary>
        public eAudioErrorCodes CreateStream(StreamConfiguration _streamConfig)
        {
            lock (m_lock)
            {
                // Microphone and reference channels are summed for the stream reader; for example,
                // 4 channels plus 2 reference channels gives 6.
                var channelsCount = _streamConfig.StreamInfo.ChannelsCount + _streamConfig.StreamInfo.RefChannelsCount;
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Creating listener module stream:\n\tChannels count: {0}\n\tSpeech mode: {1}.", channelsCount, _streamConfig.SpeechMode), ServiceLogComponentsMask.SNReaders);

                if (IsReaderThreadAlive == false)
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Stream and notification reader thread not started.", ServiceLogComponentsMask.SNReaders);
                    return eAudioErrorCodes.AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED;
                }

                var result = eAudioErrorCodes.AUDIO_SUCCESS;
                if (m_streamState == StreamState.Closed)
                {
                    try
                    {
                        // The three steps run in order and each failure throws, so one catch block
                        // handles them all and a later step never runs after an earlier one fails.
                        if (m_streamReader.CreateStream(channelsCount, _streamConfig.SpeechMode) == false)
                            throw new Exception("Failed to configure stream reader.");

                        if (m_notificationReader.ConfigureWovEvent() == false)
                            throw new Exception("Failed to configure wov event.");

						if (m_notificationReader.Start() == false)
							throw new Exception("Failed to start wov notification thread.");

                        // The state changes only after all three steps succeed, so any failure
                        // leaves the stream Closed and a later CreateStream can retry.
                        m_streamState = StreamState.Stopped;
                    }
                    catch (Exception e)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage("Failed to create listener module stream! Inner message: " + e.Message, ServiceLogComponentsMask.SNReaders);
                        result = eAudioErrorCodes.AUDIO_ERROR_OTHER;

                        // Rollback destroys the stream reader's stream. An error here is only
                        // logged, so the caller still gets AUDIO_ERROR_OTHER rather than an
                        // exception.
                        try
                        {
                            m_streamReader.DestroyStream();
                        }
                        catch (Exception exc)
                        {
                            AudioServiceLogger.Instance.LogErrorMessage("Stream creation rollback failed! Inner message: " + exc.Message, ServiceLogComponentsMask.SNReaders);
                        }
                    }
                }
                else
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Listener module stream already created.", ServiceLogComponentsMask.SNReaders);
                }

                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Listener stream creation reuslt: {0}",result), ServiceLogComponentsMask.SNReaders);
                return result;
            }
        }

        /// <summary>
        /// Unlike the other stream calls, errors here are rethrown rather than turned into a result
        /// code. Destroying an already Closed stream just logs and returns.
        /// </summary>
        public void DestroyStream()
        {
            lock (m_lock)
            {
                try
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Destroying listener stream.", ServiceLogComponentsMask.SNReaders);

                    if (m_streamState != StreamState.Closed)
                    {
                        // Notifications are stopped first, then StopStream raises StreamingStopped
                        // if the stream was Started. The state is marked Closed before the stream
                        // reader destroys the stream.
                        m_notificationReader.Stop();

                        StopStream();
                        m_streamState = StreamState.Closed;
                        m_streamReader.DestroyStream();
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogInfoMessage("Listener stream already destroyed.", ServiceLogComponentsMask.SNReaders);
                    }
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Listener module couldn't destroy the stream! Inner message: " + e.Message, ServiceLogComponentsMask.SNReaders);
                    throw;
                }
            }
        }

        /// <summary>
        /// Starting a Stopped stream moves it to Started, while a stream that is already Started is
        /// left as is and reports success. A Closed stream returns
        /// AUDIO_ERROR_STREAM_SESSION_NOT_STARTED because CreateStream must come first.
        /// </summary>
        public eAudioErrorCodes StartStream()
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Starting listener module stream.", ServiceLogComponentsMask.SNReaders);
                var result = eAudioErrorCodes.AUDIO_SUCCESS;

                if (m_streamState == StreamState.Stopped)
                {
                    try
                    {
                        m_streamReader.Start();
                        // Subscribers run after the reader starts but before the state changes. If
                        // a handler throws, the catch below returns AUDIO_ERROR_OTHER and the
                        // state stays Stopped.
                        StreamingStarted?.Invoke(this, EventArgs.Empty);

                        m_streamState = StreamState.Started;
                    }
                    catch (Exception e)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage("Listener module couldn't start the stream! Inner message: " + e.Message, ServiceLogComponentsMask.SNReaders);
                        result = eAudioErrorCodes.AUDIO_ERROR_OTHER;
                    }
                }
                else if (m_streamState == StreamState.Started)
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Listener module stream already started.", ServiceLogComponentsMask.SNReaders);
                }
                else
                {
                    AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Cannot start listener module stream, invalid stream state: {0}.", m_streamState), ServiceLogComponentsMask.SNReaders);
                    result = eAudioErrorCodes.AUDIO_ERROR_STREAM_SESSION_NOT_STARTED;
                }

                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Listener module stream start result: {0}.", result), ServiceLogComponentsMask.SNReaders);
                return result;
            }
        }

        /// <summary>
        /// Only a Started stream is acted on; Stopped or Closed streams log and return success.
        /// </summary>
        public eAudioErrorCodes StopStream()
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Stopping listener module stream.", ServiceLogComponentsMask.SNReaders);
                var result = eAudioErrorCodes.AUDIO_SUCCESS;

                if (m_streamState == StreamState.Started)
                {
                    try
                    {
                        // StreamingStopped is raised before the stream reader stops, so
                        // subscribers are told while the reader is still running.
                        StreamingStopped?.Invoke(this, EventArgs.Empty);
                        m_streamReader.Stop();

                        m_streamState = StreamState.Stopped;
                    }
                    catch (Exception e)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage("Listener module couldn't stop the stream! Inner message: " + e.Message, ServiceLogComponentsMask.SNReaders);
                        result = eAudioErrorCodes.AUDIO_ERROR_OTHER;
                    }
                }
                else
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Listener module stream already stopped.", ServiceLogComponentsMask.SNReaders);
                }

                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Listener module stream stop result: {0}.", result), ServiceLogComponentsMask.SNReaders);
                return result;
            }
        }

        #endregion

        #region Thread Handling

        /// <summary>
        /// Called only from the constructor, before any other thread can see this object. A second
        /// thread is never created while the first is alive.
        /// </summary>
        private void StartThread()
        {
            if (IsReaderThreadAlive == false)
            {
                m_readerThread = new Thread(ThreadRun);
                m_readerThread.Name = "ReaderThread";
                m_readerThread.Start();
            }
        }

        /// <summary>
        /// The exit event makes the thread close the stream and leave its loop. If the thread does
        /// not finish within c_readerThreadTmeoutMs, this only logs and returns.
        /// </summary>
        private void StopThread()
        {
            if(IsReaderThreadAlive == true)
            {
                m_exitEvent.Set();
                if (m_readerThread.Join(c_readerThreadTmeoutMs) == false)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(string.Format("{0} not stopped in specified time: {1} ms.", m_readerThread.Name, c_readerThreadTmeoutMs), ServiceLogComponentsMask.SNReaders);
                }
            }
        }

        /// <summary>
        /// The loop waits on the ordered handle array and dispatches on the returned index. Each
        /// pass that completes without an exception lowers exceptionCount by one, and each
        /// exception raises it by one.
        /// </summary>
        private void ThreadRun()
        {
            m_run = true;
            AudioServiceLogger.Instance.LogInfoMessage("Stream and notification reader thread is now running.", ServiceLogComponentsMask.SNReaders);

            var awaitedEvents = GetAwaitedEvents();
            uint exceptionCount = 0;

            while (m_run == true)
            {
                try
                {
                    // Each index is cast back to AwaitedEvents, which works only because
                    // GetAwaitedEvents orders the array by enum value.
                    var index = (AwaitedEvents)WaitHandle.WaitAny(awaitedEvents);

                    switch (index)
                    {
                        case AwaitedEvents.Exit:
                            HandleExitEvent();
                            break;

                        case AwaitedEvents.Driver:
                            HandleDriverEvent();
                            break;

                        default:
                            AudioServiceLogger.Instance.LogWarningMessage(string.Format("Unexpected event id: {0}.", index), ServiceLogComponentsMask.SNReaders);
                            break;
                    }

                    if(exceptionCount > 0)
                    {
                        --exceptionCount;
                    }
                }
                catch (Exception e)
                {
                    ++exceptionCount;

                    AudioServiceLogger.Instance.LogErrorMessage(string.Format("Exception thrown while handling notification ({0}):\n{1}.", exceptionCount, e.ToString()), ServiceLogComponentsMask.SNReaders);
                    // For example, six exceptions in a row take the count to 6, which is above
                    // c_maxAllowedExceptionCount of 5, so the exit event is set and the next
                    // WaitAny returns Exit. A failure followed by a success keeps the count
                    // between 0 and 1.
                    if (exceptionCount > c_maxAllowedExceptionCount)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(string.Format("Max exceptions count reached {0}, thread will be stopped", c_maxAllowedExceptionCount), ServiceLogComponentsMask.SNReaders);
                        m_exitEvent?.Set();
                    }
                }
            }

            AudioServiceLogger.Instance.LogInfoMessage("Stream and notification reader thread stopped.", ServiceLogComponentsMask.SNReaders);
        }

        /// <summary>
        /// Clients hear AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED only if a stream was open. m_run is
        /// cleared in finally, so the loop still ends when DestroyStream throws, and that exception
        /// is then counted by ThreadRun's catch.
        /// </summary>
        private void HandleExitEvent()
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Now closing the main listener thread.", ServiceLogComponentsMask.SNReaders);

                try
                {
                    if (m_streamState != StreamState.Closed)
                    {
                        DestroyStream();
                        SignalError(eAudioErrorCodes.AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED);
                    }
                }
                finally
                {
                    m_run = false;
                }
            }
        }

        private void HandleDriverEvent()
        {
            lock (m_lock)
            {
                if (IsReaderThreadAlive == false)
                    return;

                OedNotification notification;
                // A false result, such as an unsupported event type, is only logged and nothing is
                // forwarded.
                if (m_notificationReader.GetWovNotification(out notification) == true)
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Event type: " + notification.GetType().Name, ServiceLogComponentsMask.SNReaders);
                    // Subscribers run on the reader thread while m_lock is held, so no stream
                    // operation can change state during the callback.
                    OnDriverNotification?.Invoke(this, notification);
                }
                else
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("No notification.", ServiceLogComponentsMask.SNReaders);
                }
            }
        }

        /// <summary>
        /// Sorting by key gives Exit at index 0 and Driver at index 1. The array is built once when
        /// the thread starts.
        /// </summary>
        private WaitHandle[] GetAwaitedEvents()
        {
            return m_awaitedEventsDictionary.OrderBy(pair => pair.Key).Select(pair => pair.Value).ToArray();
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// All five events are raised while m_lock is held.
        /// </summary>
        public event EventHandler StreamingStarted;
        public event EventHandler StreamingStopped;
        public event EventHandler<OedNotification> OnDriverNotification;
        public event EventHandler<eAudioErrorCodes> OnErrorEvent;
        public event EventHandler<KsStatus> OnDefaultEndpointDeviceChanged;

        #endregion

        #region Attributes

        private const int c_readerThreadTmeoutMs = 1000;
        /// <summary>
        /// The exception count must go above this value, not merely reach it, before the thread is
        /// told to exit.
        /// </summary>
        private const uint c_maxAllowedExceptionCount = 5;

        /// <summary>
        /// AutoResetEvent, so the wait that returns Exit consumes the signal.
        /// </summary>
        private AutoResetEvent m_exitEvent = new AutoResetEvent(false);

        #endregion
    }
}
