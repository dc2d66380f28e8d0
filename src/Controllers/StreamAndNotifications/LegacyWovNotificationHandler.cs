/*
 * Hands the reader one of a fixed set of notification objects for each pending event.
 * GetNotification asks the listener control for the pending event type, keyed by the current
 * process id, and looks that type up in a two-entry table. Known types return true with a prebuilt
 * notification, and other types return false and null. Resetting asks the listener to reset
 * notifications for the same process id, and stopping goes through that reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.OedNotifications;
using MiteRia.WovNotification;

namespace MiteRia.Controllers.StreamAndNotifications
{
    public sealed class LegacyWovNotificationHandler : NotificationHandler
    {
        public LegacyWovNotificationHandler(IIntelListenerControl _listener)
        {
            m_listener = _listener;

            // Each entry is built once, with zero fields and an empty Guid, so every
            // GetNotification call for that type returns the same shared instance rather than a
            // new object.
            m_notifications = new Dictionary<eIntcEventNotificationType, OedNotification>
            {
                { eIntcEventNotificationType.Wup, new KeyPhraseDetectionNotification(0, 0, 0, 0, 0, 0, 0, 0, Guid.Empty) },
                { eIntcEventNotificationType.StreamDataReady, new SpeechPositionNotification(0, 0) }
            };

            m_notificationReadyEvent = new AutoResetEvent(false);
        }

        #region Methods

        public override bool GetNotification(out OedNotification _notifcation)
        {
            eIntcEventNotificationType eventType;
            // The process id ties this query to this process, and ResetNotificationsMethod passes
            // the same id, so both calls refer to the same registration.
            m_listener.LQueryNotif((uint)Process.GetCurrentProcess().Id, out eventType);

            AudioServiceLogger.Instance.LogVerboseMessage(string.Format("{0}: Event type: {1}", m_handlerName, eventType), ServiceLogComponentsMask.SNReaders);

            // Any event type outside the two table keys is logged as a warning and reported as
            // false, so the caller gets no notification for it.
            if (m_notifications.ContainsKey(eventType))
            {
                _notifcation = m_notifications[eventType];
                return true;
            }

            AudioServiceLogger.Instance.LogWarningMessage(string.Format("{0}: Not supported event type: {1}", m_handlerName, eventType), ServiceLogComponentsMask.SNReaders);
            _notifcation = null;
            return false;
        }

        #endregion

        #region NotificationHandler Implementation

        protected override void HandleEventMethod()
        {
            // The event is an AutoResetEvent, so one Set wakes one waiting thread and then clears
            // itself.
            m_notificationReadyEvent.Set();
        }

        protected override void ResetNotificationsMethod()
        {
            m_listener.LReset((uint)Process.GetCurrentProcess().Id);
        }


        protected override void StopMethod()
        {
            ResetNotifications();
        }

        #endregion

        #region Members

        private readonly Dictionary<eIntcEventNotificationType, OedNotification> m_notifications;
        private readonly IIntelListenerControl m_listener;

        #endregion
    }
}
