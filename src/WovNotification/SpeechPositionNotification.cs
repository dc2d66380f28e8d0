/*
 * Carries the driver's stream write position as an 8-byte value right after the header, and merges
 * runs of such notifications in the queue. When dequeued from the front, it absorbs every directly
 * following speech-position entry, taking the last one's position and performance count. It
 * removes them all, so consumers see only the newest position.
 */
namespace MiteRia.WovNotification {
    using MiteRia.OedNotifications;
    using DataTypes.OedNotificationTypes;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    [NotificationAttributes(Type = OedNotificationType.StreamDataReady)]
    public class SpeechPositionNotification : OedNotification {
        public const int DataSize = 16;

        public ulong WritePositionInBlocks { get; private set; }

        public SpeechPositionNotification(byte[] _notificationData)
            : base(_notificationData, DataSize)
        {
            // Position is read at HeaderSize, the first data byte; the base constructor has
            // already required 17 + 16 = 33 bytes.
            WritePositionInBlocks = BitConverter.ToUInt64(_notificationData, OedNotification.HeaderSize);
        }

        public SpeechPositionNotification(ulong _performanceCount, ulong _writePositionInBlocks)
            : base(OedNotificationType.StreamDataReady, _performanceCount, DataSize)
        {
            WritePositionInBlocks = _writePositionInBlocks;
        }

        /// <summary>
        /// The run starts with this entry, so TakeWhile yields at least one item. For example,
        /// [S(pos 5), S(pos 9), K, S(12)] gives a run of two: this object becomes position 9, both
        /// are removed, and K stays at the front.
        /// </summary>
        public override void Merge(ref List<IMergableNotification> _list) {
            IEnumerable<IMergableNotification> results = _list.TakeWhile(x => x is SpeechPositionNotification);
            SpeechPositionNotification resultNotification = results.Last() as SpeechPositionNotification;
            WritePositionInBlocks = resultNotification.WritePositionInBlocks;
            PerformanceCount = resultNotification.PerformanceCount;
            // Count() re-runs the lazy TakeWhile before RemoveRange changes the list.
            _list.RemoveRange(0, results.Count());
        }

        public override bool Equals(object _notification) {
            if (base.Equals(_notification)) {
                if (_notification is SpeechPositionNotification notification) {
                    return WritePositionInBlocks == notification.WritePositionInBlocks;
                }
            }
            return false;
        }

        public override int GetHashCode() {
            // Hashes the virtual ToString text, which includes WritePositionInBlocks.
            return base.GetHashCode();
        }

        public override byte[] ToArray() {
            List<byte> notificationData = new List<byte>();
            notificationData.AddRange(base.ToArray());
            notificationData.AddRange(BitConverter.GetBytes(WritePositionInBlocks));
            notificationData.AddRange(BitConverter.GetBytes(PerformanceCount));

            return notificationData.ToArray();
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder(base.ToString());

            stringBuilder.AppendLine(string.Format("\t WritePositionInBlocks: {0}", WritePositionInBlocks));

            return stringBuilder.ToString();
        }
    }
}
