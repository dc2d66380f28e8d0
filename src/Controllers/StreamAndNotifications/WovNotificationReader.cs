/*
 * Runs a dedicated thread that waits on the listener's WoV event and a stop event, handing each
 * WoV signal to the injected notification handler, which queues the notifications that consumers
 * then take through GetWovNotification and the handler's ready event. ConfigureWovEvent must be
 * called before Start, because Start launches the thread only when a valid WoV event is present.
 * Stop, Start, ConfigureWovEvent and IsRunning share one lock, and Stop stops the handler, signals
 * the stop event and joins the thread. Disposal stops the thread and then disposes the wait
 * handles and the handler.
 */
using MiteRia.OedNotifications;
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using MiteRia.ControlModuleWrapper;

namespace MiteRia.Controllers.StreamAndNotifications
{
    public class WovNotificationReader : IWovNotificationReader, IDisposable
    {
        #region Private properties
        private Thread m_readerThread = null;
        /// <summary>
        /// The index from WaitAny is cast straight to AwaitedEvent, so Stop must be the first
        /// handle and Wov the second; Stop is added in the constructor and Wov in
        /// ConfigureWovEvent.
        /// </summary>
        private Dictionary<AwaitedEvent, EventWaitHandle> m_awaitedEvents;
        private enum AwaitedEvent { Stop = 0, Wov };
        private readonly object m_readerLock;

        private bool m_disposed;
        #endregion

        #region Private properties - injected
        private EventWaitHandle m_wovEvent = null;
        private readonly IIntelListenerControl m_listener;
        private readonly INotificationHandler m_notificationHandler;
        #endregion

        #region Public properties

        public bool IsRunning
        {
            get
            {
                // The lock is re-entrant for the same thread, so methods that already hold it can
                // still read this property.
                lock (m_readerLock)
                {
                    return m_readerThread?.IsAlive == true;
                }
            }
        }
        #endregion

        #region Public methods

        public WovNotificationReader(
            IIntelListenerControl _listener,
            INotificationHandler _notificationHandler)
        {
            m_listener = _listener;
            m_notificationHandler = _notificationHandler;
            m_readerLock = new object();
            m_awaitedEvents = new Dictionary<AwaitedEvent, EventWaitHandle>();
            // Auto-reset, so a Stop signal is consumed by the single WaitAny that wakes on it and
            // does not carry over to a later run.
            m_awaitedEvents[AwaitedEvent.Stop] = new AutoResetEvent(false);
        }

        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    Stop();
                    foreach (var _waitHandle in m_awaitedEvents.Values)
                    {
                        _waitHandle?.Dispose();
                    }
                    m_notificationHandler.Dispose();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public EventWaitHandle GetNotificationReadyEvent()
        {
            return m_notificationHandler.GetNotificationReadyEvent();
        }

        public bool ConfigureWovEvent()
        {
            lock (m_readerLock)
            {
                bool retValue = false;

                // The reader thread copies the handle array when it starts, so a new event could
                // take effect only on the next Start; changing it while running is refused.
                if (IsRunning)
                {
                    AudioServiceLogger.Instance.LogWarningMessage(
                        "Wov event can't be changed while reader thread is still running.",
                        ServiceLogComponentsMask.SNReaders);
                }
                else
                {
                    retValue = AssignWovEvent() && IsWovEventValid();

                    if (!retValue)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(
                            "Failed to configure wov event.",
                            ServiceLogComponentsMask.SNReaders);
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogInfoMessage(
                            "Wov event successfully configured.",
                            ServiceLogComponentsMask.SNReaders);

                        // Assigning by key replaces any earlier Wov entry instead of adding a
                        // second one.
                        m_awaitedEvents[AwaitedEvent.Wov] = m_wovEvent;
                    }
                }
                return retValue;
            }
        }

        public bool Start()
        {
            lock (m_readerLock)
            {
                if (!IsRunning)
                {
                    if (IsWovEventValid())
                    {
                        StartThread();
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(
                            "Wov event not configured.",
                            ServiceLogComponentsMask.SNReaders);
                    }
                }

                // Also true when the thread was already running; false when the event is not
                // configured.
                return IsRunning;
            }
        }

        public void ResetNotifications()
        {
            m_notificationHandler.ResetNotifications();
        }

        public void Stop()
        {
            lock (m_readerLock)
            {
                if (IsRunning)
                {
                    // Stopping the handler first clears its read flag, so a drain in progress ends
                    // after its current read and the thread returns to WaitAny, where it sees the
                    // stop signal.
                    m_notificationHandler.Stop();
                    m_awaitedEvents[AwaitedEvent.Stop].Set();
                    // Join waits while holding the lock, so Start and ConfigureWovEvent block
                    // until the thread has exited.
                    m_readerThread.Join();
                }
            }
        }

        public bool GetWovNotification(out OedNotification _notification)
        {
            return m_notificationHandler.GetNotification(out _notification);
        }
        #endregion

        #region Private methods
        private bool IsWovEventValid()
        {
            return m_wovEvent != null &&
                !m_wovEvent.SafeWaitHandle.IsInvalid &&
                !m_wovEvent.SafeWaitHandle.IsClosed;
        }

        private void StartThread()
        {
            m_readerThread = new Thread(ReadNotifications);
            m_readerThread.Name = "WovNotificationReaderThread";
            m_readerThread.Start();
        }

        private bool AssignWovEvent()
        {
            try
            {
                // The listener's handle is wrapped by swapping the SafeWaitHandle of a new
                // EventWaitHandle, so waits on m_wovEvent wait on the listener's handle.
                var waitHandle = m_listener.LWaitHandle(Convert.ToUInt32(System.Diagnostics.Process.GetCurrentProcess().Id)).SafeWaitHandle;
                m_wovEvent = new EventWaitHandle(false, EventResetMode.AutoReset)
                {
                    SafeWaitHandle = waitHandle
                };
                return true;
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to get wait handle from listener object.\n{ex}", ServiceLogComponentsMask.SNReaders);
                return false;
            }
        }

        private void ReadNotifications()
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                m_readerThread.Name + " is now started.",
                ServiceLogComponentsMask.SNReaders);

            bool loop = true;
            // Taken once at thread start; WaitAny returns the lowest signalled index, so when both
            // events are signalled Stop wins over Wov.
            var eventsToBeAwaited = m_awaitedEvents.Values.ToArray();

            while (loop)
            {
                var eventType = (AwaitedEvent)WaitHandle.WaitAny(eventsToBeAwaited);

                switch (eventType)
                {
                    case AwaitedEvent.Stop:
                        loop = false;
                        break;

                    case AwaitedEvent.Wov:
                        // Runs the handler's drain on this thread; the next wait starts only after
                        // it returns.
                        m_notificationHandler.HandleEvent();
                        break;

                    default:
                        AudioServiceLogger.Instance.LogWarningMessage(
                                            "Unsupported event type.",
                                            ServiceLogComponentsMask.SNReaders);
                        break;
                }
            }

            AudioServiceLogger.Instance.LogInfoMessage(
                m_readerThread.Name + " stopped.",
                ServiceLogComponentsMask.SNReaders);
        }
        #endregion
    }
}
