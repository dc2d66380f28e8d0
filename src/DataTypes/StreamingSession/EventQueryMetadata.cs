/*
 * Plain value struct with no behaviour, grouping buffer warning flags, two frame counts, a key
 * phrase id and two signed scores.
 */
using CalrinoAudioTypes;

namespace MiteRia.DataTypes.StreamingSession {
    public struct EventQueryMetadata {
        public eIntelAudioBufferWarrningFlags BufferWarningFlags;
        public uint OnsetBufferFrames;
        public uint PhraseFrames;
        public ushort KeyPhraseId;
        public short SvScore;
        public short KpdScore;
    }
}
