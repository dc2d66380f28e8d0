/*
 * Base class for notification handlers that wraps the three public operations, ResetNotifications,
 * Stop and HandleEvent, in log messages and delegates the real work to abstract methods of the
 * derived class. It also holds the notification-ready event that derived classes create and
 * signal, and releases it on disposal.
 */
using MiteRia.OedNotifications;
namespace MiteRia.Controllers.StreamAndNotifications
{
    using Logger;
    using OedNotifications;
    using System;
    using System.Threading;

    public abstract class NotificationHandler
        : INotificationHandler, IDisposable
    {
        #region Protected properties
        /// <summary>
        /// Assigned by the derived class; Dispose(true) disposes it directly, so it must be set
        /// before the handler is disposed.
        /// </summary>
        protected EventWaitHandle m_notificationReadyEvent;
        protected readonly string m_handlerName;
        #endregion

        #region Private properties
        private bool m_disposedValue = false;
        #endregion

        #region Abstract methods
        public abstract bool GetNotification(out OedNotification _notification);
        protected abstract void ResetNotificationsMethod();
        protected abstract void StopMethod();
        protected abstract void HandleEventMethod();
        #endregion

        #region Public methods
        public NotificationHandler()
        {
            // GetType returns the runtime type, so log lines carry the derived class name, for
            // example QueueNotificationHandler.
            m_handlerName = GetType().Name;
        }
        protected virtual void Dispose(bool disposing)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                    "Disposing " + m_handlerName + ".",
                    ServiceLogComponentsMask.AudioService);

            // The flag makes repeated Dispose calls release the event only once, though the log
            // line above is written on each call.
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    m_notificationReadyEvent.Dispose();
                }
                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Returns the same event object on each call; it is whatever the derived class assigned.
        /// </summary>
        public virtual EventWaitHandle GetNotificationReadyEvent()
        {
            return m_notificationReadyEvent;
        }

        public void ResetNotifications()
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                m_handlerName + ": Resetting notifications.",
                ServiceLogComponentsMask.SNReaders);

            ResetNotificationsMethod();
        }

        public void Stop()
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                m_handlerName + ": Stopping notification handler.",
                ServiceLogComponentsMask.SNReaders);

            StopMethod();
        }

        public void HandleEvent()
        {
            AudioServiceLogger.Instance.LogVerboseMessage(
                m_handlerName + ": Handling notification start.",
                ServiceLogComponentsMask.SNReaders);

            // Runs on the caller's thread; for the WoV reader that is its reader thread.
            HandleEventMethod();

            AudioServiceLogger.Instance.LogVerboseMessage(
                m_handlerName + ": Handling notification finished.",
                ServiceLogComponentsMask.SNReaders);
        }
        #endregion
    }
}
