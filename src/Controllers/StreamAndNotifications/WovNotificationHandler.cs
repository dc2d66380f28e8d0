/*
 * Defines the contract for wake-on-voice notification sources and a base class that wraps each
 * public operation in logging before forwarding it to a subclass hook. Subclasses must create
 * m_notificationReadyEvent in their constructor; the base only hands it out and disposes it.
 * Consumers wait on that event, then pull notifications with GetWovNotification until it returns
 * false.
 */
namespace MiteRia.Controllers.StreamAndNotifications {
    using Logger;
    using System;
    using System.Threading;
    using MiteRia.OedNotifications;
    using WovNotification;

    public interface IWovNotificationHandler : IDisposable {
        EventWaitHandle GetNotificationReadyEvent();
        bool GetWovNotification(out OedNotification _notification);
        void HandleWovEvent();
        void Stop();
        void ResetNotifications();
    }

    public abstract class WovNotificationHandler : IWovNotificationHandler, IDisposable {
        /// <summary>
        /// Left null by the base constructor, so every subclass must assign it before
        /// GetNotificationReadyEvent or Dispose is used.
        /// </summary>
        protected EventWaitHandle m_notificationReadyEvent;
        protected readonly string m_handlerName;

        private bool m_disposedValue = false;

        public WovNotificationHandler() {
            // GetType returns the runtime class, so log lines carry the derived handler's name,
            // e.g. WovQueueNotificationHandler.
            m_handlerName = GetType().Name;
        }

        public abstract bool GetWovNotification(out OedNotification _notification);
        protected abstract void ResetNotificationsMethod();
        protected abstract void StopMethod();
        protected abstract void HandleWovEventMethod();

        protected virtual void Dispose(bool disposing) {
            AudioServiceLogger.Instance.LogInfoMessage("Disposing " + m_handlerName + ".");
            // Repeated Dispose calls still log the message but do nothing else after the first
            // one.
            if (!m_disposedValue) {
                if (disposing) {
                    m_notificationReadyEvent.Dispose();
                }
                m_disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(true);
        }

        public virtual EventWaitHandle GetNotificationReadyEvent() {
            return m_notificationReadyEvent;
        }

        public void ResetNotifications() {
            AudioServiceLogger.Instance.LogInfoMessage(m_handlerName + ": Resetting notifications.", ServiceLogComponentsMask.SNReaders);
            ResetNotificationsMethod();
        }

        public void Stop() {
            AudioServiceLogger.Instance.LogInfoMessage(m_handlerName + ": Stopping wov notification handler.", ServiceLogComponentsMask.SNReaders);
            StopMethod();
        }

        public void HandleWovEvent() {
            AudioServiceLogger.Instance.LogVerboseMessage(m_handlerName + ": Handling wov notification start.", ServiceLogComponentsMask.SNReaders);
            HandleWovEventMethod();
            AudioServiceLogger.Instance.LogVerboseMessage(m_handlerName + ": Handling wov notification finished.", ServiceLogComponentsMask.SNReaders);
        }
    }
}
