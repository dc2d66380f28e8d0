/*
 * Serves wake-on-voice notifications from a listener control object instead of a queue. A wake
 * event only signals the auto-reset ready event. The consumer then calls GetWovNotification, which
 * asks the listener for the pending event type for the current process id and maps that type to a
 * notification object. Stopping resets the listener's state for the same process id.
 */
namespace MiteRia.Controllers.StreamAndNotifications {
    using ControlModuleWrapper;
    using DataTypes;
    using eCalrinoEventNotificationType = MiteRia.DataTypes.eIntcEventNotificationType;
    using Logger;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using MiteRia.OedNotifications;
    using WovNotification;

    public sealed class LegacyWovNotificactionHandler : WovNotificationHandler {
        /// <summary>
        /// Fixed lookup of the two supported event types. Every lookup returns the same shared
        /// instance with all-zero values, so callers learn the kind of event but get no position or
        /// score data.
        /// </summary>
        private readonly Dictionary<eCalrinoEventNotificationType, OedNotification> m_notifications
            = new Dictionary<eCalrinoEventNotificationType, OedNotification>() {
            { eCalrinoEventNotificationType.Wup, new KeyPhraseDetectionNotification(0, 0, 0, 0, 0, 0, 0, 0) },
            { eCalrinoEventNotificationType.StreamDataReady, new SpeechPositionNotification(0, 0) }
        };
        private readonly IIntelListenerControl m_listener;

        public LegacyWovNotificactionHandler(IIntelListenerControl _listener) {
            m_listener = _listener;
            // Auto-reset, so each Set from HandleWovEventMethod releases one waiting consumer and
            // then clears itself.
            m_notificationReadyEvent = new AutoResetEvent(false);
        }

        public override bool GetWovNotification(out OedNotification _notifcation) {
            m_listener.LQueryNotif((uint)Process.GetCurrentProcess().Id, out eCalrinoEventNotificationType type);
            AudioServiceLogger.Instance.LogVerboseMessage(string.Format("{0}: Event type: {1}", m_handlerName, type), ServiceLogComponentsMask.SNReaders);
            // Any type outside the two mapped keys is logged as a warning and reported as no
            // notification.
            if (m_notifications.ContainsKey(type)) {
                _notifcation = m_notifications[type];
                return true;
            }
            else {
                AudioServiceLogger.Instance.LogWarningMessage(string.Format("{0}: Not supported event type: {1}", m_handlerName, type), ServiceLogComponentsMask.SNReaders);
                _notifcation = null;
                return false;
            }
        }

        protected override void HandleWovEventMethod() {
            m_notificationReadyEvent.Set();
        }

        protected override void ResetNotificationsMethod() {
            m_listener.LReset((uint)Process.GetCurrentProcess().Id);
        }

        protected override void StopMethod() {
            ResetNotifications();
        }
    }
}
