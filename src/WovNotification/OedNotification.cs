/*
 * Base for parsed notifications, owning the 17-byte header. The header holds a type byte at 0, an
 * 8-byte performance count at 1 and an 8-byte data size at 9, all read with BitConverter in the
 * machine's byte order. Derived classes call the byte constructor with their data size, which
 * validates the buffer length. They extend Equals, ToArray and ToString with their own fields.
 */
namespace MiteRia.WovNotification {
    using DataTypes.WovNotificationTypes;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public abstract class OedNotification : IMergableNotification {

        public const int HeaderSize = 17;
        private const int NotificationTypeOffset = 0;
        private const int PerformanceCountOffset = 0x1;
        private const int NotificationDataSizeOffset = 9;

        public abstract void Merge(ref List<IMergableNotification> _mergableNotificationList);

        public OedNotificationTypes NotificationType {
            get;
        }

        /// <summary>
        /// Settable by derived classes so a merge can carry over the latest count.
        /// </summary>
        public ulong PerformanceCount { get; protected set; }

        public ulong NotificationDataSize {
            get;
        }

        public OedNotification(byte[] _notification, int _derivedNotificationSize) {
            int minumumSize = OedNotification.HeaderSize + _derivedNotificationSize;
            // For example, a key-phrase detection needs 17 + 40 = 57 bytes, so a 56-byte buffer
            // throws before any field is read.
            if (_notification.Length < minumumSize) {
                throw new ArgumentException(string.Format("Too small buffer size, actual: {0}, required: {1}.", _notification.Length, minumumSize));
            }
            NotificationType = (OedNotificationTypes)_notification[OedNotification.NotificationTypeOffset];
            PerformanceCount = BitConverter.ToUInt64(_notification, OedNotification.PerformanceCountOffset);
            NotificationDataSize = BitConverter.ToUInt64(_notification, OedNotification.NotificationDataSizeOffset);
        }

        public OedNotification(OedNotificationTypes _type, ulong _performanceCount, ulong _notificationDataSize) {
            NotificationType = _type;
            PerformanceCount = _performanceCount;
            NotificationDataSize = _notificationDataSize;
        }

        public override bool Equals(object _notification) {
            return _notification is OedNotification notification
                && NotificationType == notification.NotificationType
                && PerformanceCount == notification.PerformanceCount
                && NotificationDataSize == notification.NotificationDataSize;
        }

        public override int GetHashCode() {
            // ToString is virtual, so derived fields are part of the hashed text.
            return ToString().GetHashCode();
        }

        public virtual byte[] ToArray() {
            List<byte> notificationData = new List<byte>() { (byte)NotificationType };
            notificationData.AddRange(BitConverter.GetBytes(PerformanceCount));
            notificationData.AddRange(BitConverter.GetBytes(NotificationDataSize));

            return notificationData.ToArray();
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine(string.Format("NotificationType: {0}", NotificationType));
            stringBuilder.AppendLine(string.Format("\t PerformanceCount: {0}", PerformanceCount));
            stringBuilder.AppendLine(string.Format("\t NotificationDataSize: {0}", NotificationDataSize));

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Needs only the header, so it works on a buffer the driver reported as too small. The
        /// queue handler adds HeaderSize to this value to size its retry.
        /// </summary>
        public static ulong ReadNotificationDataSize(byte[] _notificationHeaderData) {
            if (_notificationHeaderData == null || _notificationHeaderData.Length < OedNotification.HeaderSize) {
                throw new ArgumentException("Invalid header data.");
            }
            return BitConverter.ToUInt64(_notificationHeaderData, OedNotification.NotificationDataSizeOffset);
        }
    }
}
