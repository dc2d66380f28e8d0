/*
 * Parses, compares, serializes and prints a key-phrase detection notification. After the 17-byte
 * header come three 8-byte positions at offsets 17, 25 and 33, then eight 2-byte fields from 41 to
 * 55. That gives 40 data bytes ending at 57, followed optionally by a 16-byte assistant id at 57.
 * The factory selects this class through its attribute and calls the byte-array constructor, while
 * the value constructor builds instances directly. In the queue each detection is dequeued on its
 * own and never merged with its neighbours.
 */
namespace MiteRia.WovNotification {
    using MiteRia.OedNotifications;
    using DataTypes.OedNotificationTypes;
    using System;
    using System.Collections.Generic;
    using System.Text;

    [NotificationAttributes(Type = OedNotificationType.KeyPhraseDetection)]
    public class KeyPhraseDetectionNotification : OedNotification {
        /// <summary>
        /// 24 bytes of positions plus eight 2-byte fields: 24 + 16 = 40.
        /// </summary>
        public const int DataSize = 40;
        /// <summary>
        /// Offsets count from the start of the whole buffer, header included, so the first data
        /// field sits at HeaderSize.
        /// </summary>
        private const int OnsetBufferStartOffset = 17;
        private const int KeyPhraseStartOffset = 25;
        private const int CommandStartOffset = 33;
        private const int ReservedOffset = 41;
        private const int SvIdOffset = 43;
        private const int KeyPhraseIdOffset = 45;
        private const int SvScoreOffset = 47;
        private const int KeyPhraseScoreOffset = 49;
        private const int KeyPhraseIdPartOffset = 51;
        private const int ChannelIdOffset = 53;
        private const int KeyPhraseScorePartOffset = 55;
        private const int VoiceAssistantIdOffset = 57;

        public ulong OnsetBufferStart { get; }
        public ulong KeyPhraseStart { get; }
        public ulong CommandStart { get; }
        public ushort SvId { get; }
        public ushort KeyPhraseId { get; }
        public ushort SvScore { get; }
        public ushort KeyPhraseScore { get; }
        /// <summary>
        /// The four private fields are parsed but used only by Equals, ToArray and, except
        /// Reserved, ToString.
        /// </summary>
        private ushort Reserved { get; }
        private ushort KeyPhraseIdPart { get; }
        private ushort KeyPhraseScorePart { get; }
        private ushort ChannelId { get; }

        /// <summary>
        /// Assistant whose key phrase was detected; the driver sends its id after the detection
        /// data, and older drivers do not (empty id).
        /// </summary>
        public Guid VoiceAssistantId { get; }

        /// <summary>
        /// The base constructor throws ArgumentException unless the buffer holds at least 57 bytes,
        /// so every fixed-offset read below is in range.
        /// </summary>
        public KeyPhraseDetectionNotification(byte[] _notificationData)
            : base(_notificationData, KeyPhraseDetectionNotification.DataSize)
        {
            OnsetBufferStart = BitConverter.ToUInt64(_notificationData, KeyPhraseDetectionNotification.OnsetBufferStartOffset);
            KeyPhraseStart = BitConverter.ToUInt64(_notificationData, KeyPhraseDetectionNotification.KeyPhraseStartOffset);
            CommandStart = BitConverter.ToUInt64(_notificationData, KeyPhraseDetectionNotification.CommandStartOffset);
            Reserved = BitConverter.ToUInt16(_notificationData, KeyPhraseDetectionNotification.ReservedOffset);
            SvId = BitConverter.ToUInt16(_notificationData, KeyPhraseDetectionNotification.SvIdOffset);
            KeyPhraseId = BitConverter.ToUInt16(_notificationData, KeyPhraseDetectionNotification.KeyPhraseIdOffset);
            SvScore = BitConverter.ToUInt16(_notificationData, KeyPhraseDetectionNotification.SvScoreOffset);
            KeyPhraseScore = BitConverter.ToUInt16(_notificationData, KeyPhraseDetectionNotification.KeyPhraseScoreOffset);
            KeyPhraseIdPart = BitConverter.ToUInt16(_notificationData, KeyPhraseDetectionNotification.KeyPhraseIdPartOffset);
            ChannelId = BitConverter.ToUInt16(_notificationData, KeyPhraseDetectionNotification.ChannelIdOffset);
            KeyPhraseScorePart = BitConverter.ToUInt16(_notificationData, KeyPhraseDetectionNotification.KeyPhraseScorePartOffset);
            // The id needs 57 + 16 = 73 bytes; a shorter buffer leaves the property at
            // default(Guid).
            if (_notificationData.Length >= VoiceAssistantIdOffset + 16)
            {
                byte[] voiceAssistantId = new byte[16];
                Array.Copy(_notificationData, VoiceAssistantIdOffset, voiceAssistantId, 0, voiceAssistantId.Length);
                // Guid(byte[]) reads the bytes in the same order Guid.ToByteArray produces, which
                // is mixed-endian for the first three groups.
                VoiceAssistantId = new Guid(voiceAssistantId);
            }
        }

        /// <summary>
        /// Reserved and the three private part fields stay 0 on this path.
        /// </summary>
        public KeyPhraseDetectionNotification(ulong _performanceCounter,
            ulong _onsetBufferStart, ulong _keyPhraseStart, ulong _commandStart,
            ushort _svId, ushort _keyPhraseId, ushort _svScore, ushort _keyPhraseScore, Guid _voiceAssistantId = default(Guid))
            : base(OedNotificationType.KeyPhraseDetection, _performanceCounter, KeyPhraseDetectionNotification.DataSize) {
            OnsetBufferStart = _onsetBufferStart;
            KeyPhraseStart = _keyPhraseStart;
            CommandStart = _commandStart;
            SvId = _svId;
            KeyPhraseId = _keyPhraseId;
            SvScore = _svScore;
            KeyPhraseScore = _keyPhraseScore;
            VoiceAssistantId = _voiceAssistantId;
        }

        /// <summary>
        /// Removes only this entry from the queue list, so consecutive detections are delivered one
        /// by one.
        /// </summary>
        public override void Merge(ref List<IMergableNotification> _list) {
            _list.Remove(this);
        }

        /// <summary>
        /// Compares the header through base.Equals and every fixed field, but not VoiceAssistantId.
        /// </summary>
        public override bool Equals(object _notification) {
            return base.Equals(_notification)
                && _notification is KeyPhraseDetectionNotification notification
                && OnsetBufferStart == notification.OnsetBufferStart
                && KeyPhraseStart == notification.KeyPhraseStart
                && CommandStart == notification.CommandStart
                && Reserved == notification.Reserved
                && SvId == notification.SvId
                && KeyPhraseId == notification.KeyPhraseId
                && SvScore == notification.SvScore
                && KeyPhraseScore == notification.KeyPhraseScore
                && KeyPhraseIdPart == notification.KeyPhraseIdPart
                && ChannelId == notification.ChannelId
                && KeyPhraseScorePart == notification.KeyPhraseScorePart;
        }

        public override int GetHashCode() {
            // Hashes the ToString text, which covers every field Equals compares except Reserved,
            // so equal objects give equal hashes.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Writes the header, then the fields in the same order and widths the parser reads them,
        /// giving 17 + 40 = 57 bytes. The assistant id is not written.
        /// </summary>
        public override byte[] ToArray() {
            List<byte> notificationData = new List<byte>();
            notificationData.AddRange(base.ToArray());
            notificationData.AddRange(BitConverter.GetBytes(OnsetBufferStart));
            notificationData.AddRange(BitConverter.GetBytes(KeyPhraseStart));
            notificationData.AddRange(BitConverter.GetBytes(CommandStart));
            notificationData.AddRange(BitConverter.GetBytes(Reserved));
            notificationData.AddRange(BitConverter.GetBytes(SvId));
            notificationData.AddRange(BitConverter.GetBytes(KeyPhraseId));
            notificationData.AddRange(BitConverter.GetBytes(SvScore));
            notificationData.AddRange(BitConverter.GetBytes(KeyPhraseScore));
            notificationData.AddRange(BitConverter.GetBytes(KeyPhraseIdPart));
            notificationData.AddRange(BitConverter.GetBytes(ChannelId));
            notificationData.AddRange(BitConverter.GetBytes(KeyPhraseScorePart));

            return notificationData.ToArray();
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder(base.ToString());

            stringBuilder.AppendLine(string.Format("\t OnsetBufferStart: {0}", OnsetBufferStart));
            stringBuilder.AppendLine(string.Format("\t KeyPhraseStart: {0}", KeyPhraseStart));
            stringBuilder.AppendLine(string.Format("\t CommandStart: {0}", CommandStart));
            stringBuilder.AppendLine(string.Format("\t SvId: {0}, SvScore: {1}", SvId, SvScore));
            stringBuilder.AppendLine(string.Format("\t KeyPhraseId: {0}, KeyPhraseIdPart: {1}", KeyPhraseId, KeyPhraseIdPart));
            stringBuilder.AppendLine(string.Format("\t KeyPhraseScore: {0}, KeyPhraseScorePart: {1}", KeyPhraseScore, KeyPhraseScorePart));
            stringBuilder.AppendLine(string.Format("\t ChannelId: {0}", ChannelId));

            return stringBuilder.ToString();
        }
    }
}
