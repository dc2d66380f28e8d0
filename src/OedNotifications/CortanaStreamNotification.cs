/*
 * Parses and serializes a notification that carries a single 4-byte status value right after the
 * 0x11-byte header, so a full buffer is 0x15 bytes. Equality adds the status to the header check,
 * and Merge removes the first equal entry from the list.
 */
namespace MiteRia.OedNotifications
{
    using DataTypes;
    using DataTypes.OedNotificationTypes;
    using System;
    using System.Collections.Generic;
    using System.Text;

    [NotificationAttributes(Type = OedNotificationType.CortanaStreamState)]
    public class CortanaStreamNotification : OedNotification
    {
        public const int DataSize = 0x04;

        public CortanaStatusType CortanaStatus { get; }

        public CortanaStreamNotification(byte[] _notificationData) : base(_notificationData, DataSize)
        {
            // The uint is cast without a range check, so values outside CortanaStatusType pass
            // through unchanged.
            CortanaStatus = (CortanaStatusType) BitConverter.ToUInt32(_notificationData, 0x11);
        }

        public CortanaStreamNotification(ulong _performanceCount, CortanaStatusType _cortanaStatus) : base(
            OedNotificationType.CortanaStreamState, _performanceCount, DataSize)
        {
            CortanaStatus = _cortanaStatus;
        }

        public override void Merge(ref List<IMergableNotification> _list)
        {
            _list.Remove(this);
        }

        public override bool Equals(object _notification)
        {
            if (base.Equals(_notification))
            {
                if (_notification is CortanaStreamNotification acaNotification)
                {
                    return CortanaStatus == acaNotification.CortanaStatus;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override byte[] ToArray()
        {
            var data = new List<byte>();

            data.AddRange(base.ToArray());
            // The status is written back as the same 4-byte uint, giving a 21-byte array that
            // matches what the parsing constructor reads.
            data.AddRange(BitConverter.GetBytes((uint)CortanaStatus));

            return data.ToArray();
        }

        public override string ToString()
        {
            var builder = new StringBuilder(base.ToString());
            builder.AppendLine($"\t CortanaStatus: {CortanaStatus}");
            return builder.ToString();
        }
    }
}
