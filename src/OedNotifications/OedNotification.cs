/*
 * Defines the 0x11-byte header that notifications share: a type byte, a 64-bit performance count
 * and a 64-bit data size. The byte-array constructor checks that the buffer covers the header plus
 * the subclass's fixed data before reading anything. Subclasses such as AcaNotification then read
 * their own fields and append them after the base output in ToArray, Equals and ToString.
 * ReadNotificationDataSize reads the data size from a header on its own.
 */
namespace MiteRia.OedNotifications
{
    using DataTypes.OedNotificationTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public abstract class OedNotification : IMergableNotification
    {
        public const int HeaderSize = 0x11;

        /// <summary>
        /// The type sits at byte 0, the performance count at bytes 1 to 8 and the data size at
        /// bytes 9 to 16, which ends exactly at HeaderSize.
        /// </summary>
        private const int NotificationTypeOffset = 0x00;
        private const int PerformanceCountOffset = 0x01;
        private const int NotificationDataSizeOffset = 0x09;

        public OedNotificationType NotificationType { get; }
        public ulong PerformanceCount { get; protected set; }
        public ulong NotificationDataSize { get; }

        public OedNotification(byte[] _notification, int _derivedNotificationSize)
        {
            // For AcaNotification, 0x11 + 0x28 = 0x39 bytes are required, and a shorter buffer
            // throws before any field is read.
            int size = HeaderSize + _derivedNotificationSize;
            if (_notification.Length < size)
            {
                throw new ArgumentException($"Too small buffer size, actual: {_notification.Length}, required: {size}.");
            }

            NotificationType = (OedNotificationType)_notification[NotificationTypeOffset];
            PerformanceCount = BitConverter.ToUInt64(_notification, PerformanceCountOffset);
            NotificationDataSize = BitConverter.ToUInt64(_notification, NotificationDataSizeOffset);
        }

        public OedNotification(OedNotificationType _type, ulong _performanceCount, ulong _notificationDataSize)
        {
            NotificationType = _type;
            PerformanceCount = _performanceCount;
            NotificationDataSize = _notificationDataSize;
        }
        
        public override bool Equals(object _notification)
        {
            return _notification is OedNotification notification &&
                   NotificationType == notification.NotificationType &&
                   PerformanceCount == notification.PerformanceCount &&
                   NotificationDataSize == notification.NotificationDataSize;
        }

        public override int GetHashCode()
        {
            // Hashes the virtual ToString, so a subclass that overrides it adds its own lines to
            // the hash, and fields left out of ToString do not affect it.
            return ToString().GetHashCode();
        }

        public abstract void Merge(ref List<IMergableNotification> _mergableNotificationList);

        public virtual byte[] ToArray()
        {
            var data = new List<byte>
            {
                (byte) NotificationType
            };
            // BitConverter uses the machine's byte order, which matches how the constructor reads
            // the same fields.
            data.AddRange(BitConverter.GetBytes(PerformanceCount));
            data.AddRange(BitConverter.GetBytes(NotificationDataSize));

            return data.ToArray();
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine($"NotificationType: {NotificationType}");
            builder.AppendLine($"\t PerformanceCount: {PerformanceCount}");
            builder.AppendLine($"\t NotificationDataSize: {NotificationDataSize}");
            return builder.ToString();
        }

        public static ulong ReadNotificationDataSize(byte[] _notificationHeaderData)
        {
            // A null or short buffer throws ArgumentException rather than a null-reference or
            // range exception.
            if (_notificationHeaderData == null || _notificationHeaderData.Length < HeaderSize)
            {
                throw new ArgumentException("Invalid header data.");
            }
            return BitConverter.ToUInt64(_notificationHeaderData, NotificationDataSizeOffset);
        }
    }
}
