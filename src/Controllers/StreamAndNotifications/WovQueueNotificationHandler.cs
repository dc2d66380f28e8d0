/*
 * Reads wake-on-voice notifications from the driver through an IOCTL, parses them into
 * notification objects and buffers them in a SmartQueue for consumers. HandleWovEvent drains the
 * driver until no notification comes back, signalling the manual-reset ready event according to
 * the handling mode. GetWovNotification dequeues one merged entry and clears the event once the
 * queue is empty. Stop clears the flag that keeps the read loop going and empties the queue, and
 * the shared byte buffer only grows across reads.
 */
namespace MiteRia.Controllers.StreamAndNotifications {
    using ControlModuleWrapper.Ioctl;
    using DataTypes;
    using DataTypes.OedNotificationTypes;
    using Logger;
    using System;
    using System.Threading;
    using MiteRia.OedNotifications;
    using WovNotification;

    public class WovQueueNotificationHandler : WovNotificationHandler {
        /// <summary>
        /// Used in Threshold mode: the event is set after the 10th, 20th, 30th and later multiples
        /// of ten notifications read in one drain.
        /// </summary>
        public const uint NotificationsReadThreshold = 10;
        private readonly OedNotificationsHandlingModes m_handlingMode;
        private SmartQueue m_notificationQueue;
        private OedNotificationFactory m_notificationFactory;
        private Func<IIntelIOCTLControl> m_ioctlControlGetDelegate;
        private byte[] m_notificationBuffer;
        private bool m_readNotifications;

        public WovQueueNotificationHandler(OedNotificationsHandlingModes _handlingMode,
            Func<IIntelIOCTLControl> _ioctlControlGetDelegate,
            OedNotificationFactory _notificationFactory = null)
        {
            m_handlingMode = _handlingMode;
            m_notificationQueue = new SmartQueue();
            // Manual reset: it stays signalled until GetWovNotification finds the queue empty, so
            // consumers can keep dequeuing without waiting again.
            m_notificationReadyEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            m_notificationFactory = _notificationFactory ?? new OedNotificationFactory();
            m_ioctlControlGetDelegate = _ioctlControlGetDelegate;
            // Starts at 17 + 40 = 57 bytes, the size of a key-phrase detection without the
            // trailing assistant id.
            m_notificationBuffer = new byte[OedNotification.HeaderSize + KeyPhraseDetectionNotification.DataSize];
            AudioServiceLogger.Instance.LogVerboseMessage(string.Format("{0}: Notification handling mode: {1}.", m_handlerName, m_handlingMode), ServiceLogComponentsMask.SNReaders);
        }

        public override bool GetWovNotification(out OedNotification _notification) {
            bool dequed = m_notificationQueue.Dequeue(out IMergableNotification notification);
            _notification = dequed ? notification as OedNotification : null;
            // Checked after every dequeue, so the event is cleared only when this call took the
            // last entry or the queue was already empty.
            if (!m_notificationQueue.Any()) {
                AudioServiceLogger.Instance.LogVerboseMessage(m_handlerName + ": No more notifications in queue available.", ServiceLogComponentsMask.SNReaders);
                m_notificationReadyEvent.Reset();
            }
            return dequed;
        }

        protected override void HandleWovEventMethod() {
            try {
                // Stop can clear this flag from another call; the loop checks it before each read.
                m_readNotifications = true;
                int notificationsRead = 0;
                while (m_readNotifications) {
                    // A null result ends the drain, whether the driver reported no more items or
                    // the factory could not build a notification.
                    IMergableNotification notification = ReadNotification(m_notificationBuffer.Length);
                    if (notification != null) {
                        m_notificationQueue.Add(notification);
                        notificationsRead++;
                    }
                    else {
                        AudioServiceLogger.Instance.LogVerboseMessage(string.Format("{0}: No more notifications to read, notifications read: {1}.", m_handlerName, notificationsRead), ServiceLogComponentsMask.SNReaders);
                        if (m_notificationQueue.Any()) {
                            m_notificationReadyEvent.Set();
                        }
                        break;
                    }

                    // In threshold mode trigger readers after reading a specific number of notifications, in single mode after each one.
                    if (m_handlingMode == OedNotificationsHandlingModes.Single || m_handlingMode == OedNotificationsHandlingModes.Threshold
                        && (notificationsRead % NotificationsReadThreshold) == 0) {
                        AudioServiceLogger.Instance.LogVerboseMessage(string.Format("{0}: Setting event: Threshold ({1}) reached or single notification handling mode.", m_handlerName, NotificationsReadThreshold),
                            ServiceLogComponentsMask.SNReaders);
                        m_notificationReadyEvent.Set();
                    }
                }
            }
            catch (Exception e) {
                // Any read failure ends this drain, and notifications already added stay queued.
                AudioServiceLogger.Instance.LogErrorMessage(m_handlerName + ": Failed to read notification.\n" + e, ServiceLogComponentsMask.SNReaders);
            }
        }

        protected override void ResetNotificationsMethod() {
            m_notificationQueue.Clear();
        }

        protected override void StopMethod() {
            m_readNotifications = false;
            ResetNotifications();
        }

        private IMergableNotification ReadNotification(int _bufferSize, bool _resize = true) {
            PrepareNotificationBuffer(_bufferSize);
            // Passed by ref so the driver can report the size it needs or wrote.
            ulong bufferSize = (ulong)m_notificationBuffer.Length;
            // The control object is fetched through the delegate on every read rather than held by
            // the handler.
            uint result = m_ioctlControlGetDelegate.Invoke().GetBigParameter(IOCTL_FEATURE.FEATURE_WOV, 0xF, ref m_notificationBuffer, ref bufferSize);

            // ERROR_INSUFFICIENT_BUFFER -> 234
            if (_resize && result == 234) {
                // The needed size is the header plus the data-size field read from the buffer's
                // header bytes. For example, a data size of 56 gives a 73-byte retry. The retry
                // passes _resize false, so a second 234 falls through to the exception.
                bufferSize = OedNotification.HeaderSize + OedNotification.ReadNotificationDataSize(m_notificationBuffer);
                return ReadNotification((int)bufferSize, false);
            }
            else if (result == 0) {
                // The factory picks the notification class from the buffer's first byte.
                return m_notificationFactory.CreateNotification(m_notificationBuffer);
            }
            else if (result == 259) {
                // No more notifications.
                return null;
            }
            else {
                // Any other status, including 234 on the retry, throws and is caught in
                // HandleWovEventMethod.
                throw new Exception(string.Format("IOCTL read notification call failed, error code: {0}", result));
            }
        }

        private void PrepareNotificationBuffer(int _bufferSize) {
            // Only grows: a smaller request keeps the larger existing buffer, so once resized,
            // every later read uses the larger size.
            if (m_notificationBuffer.Length < _bufferSize) {
                AudioServiceLogger.Instance.LogVerboseMessage(string.Format("{0}: Resizing notification buffer size to: {1}", m_handlerName, _bufferSize), ServiceLogComponentsMask.SNReaders);
                m_notificationBuffer = new byte[_bufferSize];
            }
        }
    }
}
