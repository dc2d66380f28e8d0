/*
 * Parses and serializes a notification whose body, after the shared header, holds two GUIDs, an
 * event id, a size and a payload. The byte-array constructor reads the fixed fields at set offsets
 * and takes the remaining bytes as payload. The other constructor builds the same values directly.
 * ToArray writes them back in the same order, so a parsed notification reserializes to the bytes
 * it came from.
 */
namespace MiteRia.OedNotifications
{
    using DataTypes.OedNotificationTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    [NotificationAttributes(Type = OedNotificationType.AcaDetection)]
    public class AcaNotification : OedNotification
    {
        /// <summary>
        /// Offsets count from the start of the whole buffer, and each field starts where the
        /// previous one ends. For example, EventId sits at 0x11 + 0x10 = 0x21 and the payload at
        /// 0x35 + 4 = 0x39.
        /// </summary>
        private const int ModeIdOffset = 0x11;
        private const int EventIdOffset = 0x21;
        private const int ModuleIdOffset = 0x25;
        private const int SizeOffset = 0x35;
        private const int PayloadOffset = 0x39;
        private const int GuidSize = 0x10;

        /// <summary>
        /// 0x28 covers 16 + 4 + 16 + 4 bytes of fixed fields, so the base check requires at least
        /// 0x11 + 0x28 = 0x39 bytes before any field is read.
        /// </summary>
        public const int DataSize = 0x28;

        public Guid ModeId { get; }
        public uint EventId { get; }
        public Guid ModuleId { get; }
        public uint Size { get; }
        public byte[] Payload { get; }

        public AcaNotification(byte[] _notificationData) : base(_notificationData, DataSize)
        {
            ModeId = new Guid(_notificationData.Skip(ModeIdOffset)
                .Take(GuidSize)
                .ToArray());

            EventId = BitConverter.ToUInt32(_notificationData, EventIdOffset);

            ModuleId = new Guid(_notificationData.Skip(ModuleIdOffset)
                .Take(GuidSize)
                .ToArray());

            Size = BitConverter.ToUInt32(_notificationData, SizeOffset);

            // Size is compared with the bytes left after offset 0x39. A 67-byte buffer leaves 10,
            // so a Size of 12 throws. Payload still takes every remaining byte, so it can be
            // longer than Size.
            var bufferSize = _notificationData.Length - PayloadOffset;
            if (bufferSize < Size)
            {
                throw new ArgumentException($"Buffer to small, actual: {bufferSize}, expected: {Size}.");
            }
            Payload = _notificationData.Skip(PayloadOffset)
                .ToArray();
        }

        public AcaNotification(ulong _performanceCounter, Guid _modeId, uint _eventId, Guid _moduleId, uint _size,
            byte[] _payload) : base(OedNotificationType.AcaDetection, _performanceCounter,
            DataSize)
        {
            ModeId = _modeId;
            EventId = _eventId;
            ModuleId = _moduleId;
            Size = _size;
            Payload = _payload;

            if (Payload.Length != Size)
            {
                throw new ArgumentException($"Different payload size, actual: {Payload.Length}, expected: {Size}.");
            }
        }

        public override bool Equals(object _notification)
        {
            if (base.Equals(_notification))
            {
                if (_notification is AcaNotification acaNotification &&
                    ModeId == acaNotification.ModeId &&
                    EventId == acaNotification.EventId &&
                    ModuleId == acaNotification.ModuleId &&
                    Size == acaNotification.Size)
                {
                    return Payload.SequenceEqual(acaNotification.Payload);
                }
            }
            return false;
        }

        /// <summary>
        /// Relies on the base hash of ToString, which here includes the ModeId, EventId, ModuleId
        /// and Size lines, so equal notifications hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override void Merge(ref List<IMergableNotification> _list)
        {
            // List.Remove drops the first entry that Equals this one, which may be a different
            // instance with the same content.
            _list.Remove(this);
        }

        public override byte[] ToArray()
        {
            var data = new List<byte>();

            data.AddRange(base.ToArray());
            data.AddRange(ModeId.ToByteArray());
            data.AddRange(BitConverter.GetBytes(EventId));
            data.AddRange(ModuleId.ToByteArray());
            data.AddRange(BitConverter.GetBytes(Size));
            data.AddRange(Payload);

            return data.ToArray();
        }

        public override string ToString()
        {
            var builder = new StringBuilder(base.ToString());
            builder.AppendLine($"\t ModeId: {ModeId}");
            builder.AppendLine($"\t EventId: {EventId}");
            builder.AppendLine($"\t ModuleId: {ModuleId}");
            builder.AppendLine($"\t Size: {Size}");
            return builder.ToString();
        }
    }
}
