/*
 * Reads notifications for one driver feature through an IOCTL control into a queue and signals a
 * manual-reset event so consumers know when to call GetNotification. HandleEventMethod drains the
 * driver by calling ReadNotification until it reports no more data, growing the shared byte buffer
 * when a notification does not fit, and sets the event according to the handling mode.
 * GetNotification dequeues on the consumer side and resets the event once the queue is empty.
 * StopMethod ends an ongoing drain and clears the queue.
 */
using MiteRia.WovNotification;
using MiteRia.OedNotifications;
namespace MiteRia.Controllers.StreamAndNotifications
{
    using ControlModuleWrapper.Ioctl;
    using DataTypes;
    using DataTypes.OedNotificationTypes;
    using Logger;
    using OedNotifications;
    using System;
    using System.Threading;

    public class QueueNotificationHandler
        : NotificationHandler
    {
        #region Private properties
        /// <summary>
        /// In Threshold mode the event is set after every tenth notification read in one drain, for
        /// example after the 10th and the 20th.
        /// </summary>
        public const uint NotificationsReadThreshold = 10;
        private readonly OedNotificationsHandlingModes m_handlingMode;
        private SmartQueue m_notificationQueue;
        private OedNotificationFactory m_notificationFactory = null;
        private Func<IIntelIOCTLControl> m_ioctlControlGetDelegate;
        /// <summary>
        /// Starts at 4096 bytes and is only ever replaced by a larger array, so it keeps its
        /// largest size for later reads.
        /// </summary>
        private byte[] m_notificationBuffer;
        private bool m_readNotifications;
        private IOCTL_FEATURE m_featureType;
        private uint m_featureReadParamType;
        #endregion

        #region Public methods
        public QueueNotificationHandler(
            OedNotificationsHandlingModes _handlingMode,
            Func<IIntelIOCTLControl> _ioctlControlGetDelegate,
            IOCTL_FEATURE _featureType,
            OedNotificationFactory _notificationFactory = null)
        {
            m_handlingMode = _handlingMode;
            m_notificationQueue = new SmartQueue();
            // Manual reset keeps the event signalled until GetNotification empties the queue,
            // rather than releasing a single waiter.
            m_notificationReadyEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            m_notificationFactory = _notificationFactory ?? new OedNotificationFactory();
            m_ioctlControlGetDelegate = _ioctlControlGetDelegate;
            m_featureType = _featureType;
            // Must follow the assignment of m_featureType, which FeatureToParamId reads.
            m_featureReadParamType = FeatureToParamId();

            m_notificationBuffer = new byte[4096];

            AudioServiceLogger.Instance.LogVerboseMessage(
                string.Format("{0}: Notification handling mode: {1}.", m_handlerName, m_handlingMode),
                ServiceLogComponentsMask.SNReaders);
        }

        public override bool GetNotification(out OedNotification _notification)
        {
            bool bDequeRes = m_notificationQueue.Dequeue(out IMergableNotification _notif);
            // An item that is not an OedNotification gives a null notification while the result is
            // still true.
            _notification = bDequeRes ?
                _notif as OedNotification : null;

            if (!m_notificationQueue.Any())
            {
                AudioServiceLogger.Instance.LogVerboseMessage(
                    m_handlerName + ": No more notifications in queue available.",
                    ServiceLogComponentsMask.SNReaders);

                m_notificationReadyEvent.Reset();

                // An item queued between the check and the reset keeps the event set.
                if (m_notificationQueue.Any())
                {
                    m_notificationReadyEvent.Set();
                }
            }

            return bDequeRes;
        }
        #endregion

        #region Protected methods
        protected override void HandleEventMethod()
        {
            try
            {
                // StopMethod clears this from another caller, which ends the loop after the
                // current read.
                m_readNotifications = true;
                int notificationsRead = 0;

                while (m_readNotifications)
                {
                    var bufferSize = m_notificationBuffer.Length;

                    var notification = ReadNotification(bufferSize);

                    if (notification != null)
                    {
                        m_notificationQueue.Add(notification);
                        ++notificationsRead;
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogVerboseMessage(
                            $"{m_handlerName}: No more notifications to read, notifications read: {notificationsRead}.",
                            ServiceLogComponentsMask.SNReaders);

                        if (m_notificationQueue.Any())
                        {
                            m_notificationReadyEvent.Set();
                        }

                        break;
                    }

                    // Other modes set the event only when the drain ends. Example in Threshold
                    // mode with 23 notifications: the event is set after the 10th and 20th, then
                    // once more at the end if items are still queued.
                    if (m_handlingMode == OedNotificationsHandlingModes.Immediate ||
                        (m_handlingMode == OedNotificationsHandlingModes.Threshold && (notificationsRead % NotificationsReadThreshold) == 0))
                    {
                        AudioServiceLogger.Instance.LogVerboseMessage(
                            $"{m_handlerName}: Setting event: Threshold ({NotificationsReadThreshold}) reached or single notification handling mode.",
                            ServiceLogComponentsMask.SNReaders);

                        m_notificationReadyEvent.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the exception ReadNotification throws for an unrecognised
                // result code, ends the drain; notifications already queued stay queued and this
                // path does not set the event.
                AudioServiceLogger.Instance.LogErrorMessage(
                    m_handlerName + $": Failed to read notification.\n{ex}",
                    ServiceLogComponentsMask.SNReaders);
            }
        }

        protected override void ResetNotificationsMethod()
        {
            m_notificationQueue.Clear();
        }

        protected override void StopMethod()
        {
            m_readNotifications = false;
            // Goes through the public ResetNotifications so the clearing is logged like a
            // caller-initiated reset.
            ResetNotifications();
        }
        #endregion

        #region Private methods
        private IMergableNotification ReadNotification(int _bufferSize, bool _resize = true)
        {
            // The buffer only grows, so the size passed to the IOCTL can exceed _bufferSize.
            PrepareNotificationBuffer(_bufferSize);
            ulong bufferSize = (ulong)m_notificationBuffer.Length;

            // The control is fetched through the delegate on every read rather than held; the size
            // is passed by reference along with the buffer.
            uint result = m_ioctlControlGetDelegate().GetBigParameter(m_featureType, m_featureReadParamType, ref m_notificationBuffer, ref bufferSize, false);

            // Result 234 causes a single retry with a buffer sized as 17 plus the data-size field
            // read from what is already in the buffer; for example a data size of 5000 gives 5017
            // bytes. The retry passes _resize false, so a second 234 falls through to the
            // exception.
            if (_resize && result == 234u)
            {
                bufferSize = 17ul;
                bufferSize += OedNotification.ReadNotificationDataSize(m_notificationBuffer);
                return ReadNotification((int)bufferSize, false);
            }
            else if (result == 0u)
            {
                // On result 0 the factory builds the notification from the buffer contents.
                return m_notificationFactory.CreateNotification(m_notificationBuffer);
            }
            else if (result == 259u)
            {
                // Result 259 returns null, which HandleEventMethod treats as the end of the drain.
                return null;
            }
            else
            {
                throw new Exception(
                    $"IOCTL read notification call failed, error code: {result}");
            }
        }

        private void PrepareNotificationBuffer(int _bufferSize)
        {
            if (m_notificationBuffer.Length < _bufferSize)
            {
                AudioServiceLogger.Instance.LogVerboseMessage(
                    string.Format("{0}: Resizing notification buffer size to: {1}",
                    m_handlerName, _bufferSize),
                    ServiceLogComponentsMask.SNReaders);

                m_notificationBuffer = new byte[_bufferSize];
            }
        }

        /// <summary>
        /// Maps the feature to the parameter id used for notification reads: FEATURE_WOV gives 15,
        /// FEATURE_ACA gives 4, and any other feature is logged as an error and yields 0, which is
        /// then used for later reads.
        /// </summary>
        private uint FeatureToParamId()
        {
            uint _notificationParamId = 0;

            switch (m_featureType)
            {
                case IOCTL_FEATURE.FEATURE_WOV:
                    _notificationParamId = 15u;
                    break;

                case IOCTL_FEATURE.FEATURE_ACA:
                    _notificationParamId = 4u;
                    break;

                default:
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"{m_featureType} was initialized to unexpected value.",
                        ServiceLogComponentsMask.SNReaders);
                    break;
            }
            return _notificationParamId;
        }
        #endregion
    }
}
