/*
 * Immutable value that holds one detection result. It carries an id, two signed 16-bit scores, the
 * begin and end of the key phrase and of the onset buffer, and two discontinuity flags. Each
 * boundary is held twice, once as a plain value and once in frames. The constructor copies its
 * thirteen arguments without checking that they agree or that begin is not after end.
 * default(DetectionData) has all numbers zero and both flags false.
 */
using MiteRia.ControlModuleWrapper.Farfield;

namespace MiteRia.DataTypes.StreamingSession
{
    public struct DetectionData
    {
        public ushort KpId { get; }
        public short KpScore { get; }
        public short SvScore { get; }

        public uint KeyPhraseBegin { get; }
        public uint KeyPhraseBeginInFrames { get; }
        public uint KeyPhraseEnd { get; }
        public uint KeyPhraseEndInFrames { get; }

        public uint OnsetBufferBegin { get; }
        public uint OnsetBufferBeginInFrames { get; }
        public uint OnsetBufferEnd { get; }
        public uint OnsetBufferEndInFrames { get; }
        public bool OnsetBufferDiscontinuous { get; }

        public bool DiscontinuityDetected { get; }

        /// <summary>
        /// The parameters follow the property order, and several adjacent uint arguments mean a
        /// swapped pair still compiles.
        /// </summary>
        public DetectionData(ushort _kpId, short _kpScore, short _svScore,
            uint _keyPhraseBegin, uint _keyPhraseBeginInFrames, uint _keyPhraseEnd, uint _keyPhraseEndInFrames,
            uint _onsetBufferBegin, uint _onsetBufferBeginInFrames, uint _onsetBufferEnd, uint _onsetBufferEndInFrames,
            bool _onsetBufferDiscontinuous, bool _discontinuityDetected)
        {
            KpId = _kpId;
            KpScore = _kpScore;
            SvScore = _svScore;
            KeyPhraseBegin = _keyPhraseBegin;
            KeyPhraseBeginInFrames = _keyPhraseBeginInFrames;
            KeyPhraseEnd = _keyPhraseEnd;
            KeyPhraseEndInFrames = _keyPhraseEndInFrames;
            OnsetBufferBegin = _onsetBufferBegin;
            OnsetBufferBeginInFrames = _onsetBufferBeginInFrames;
            OnsetBufferEnd = _onsetBufferEnd;
            OnsetBufferEndInFrames = _onsetBufferEndInFrames;
            OnsetBufferDiscontinuous = _onsetBufferDiscontinuous;
            DiscontinuityDetected = _discontinuityDetected;
        }


        /// <summary>
        /// Prints one tab-indented line per property in declaration order, with no newline after
        /// the last line.
        /// </summary>
        public override string ToString()
        {
            return "Detection data:\n" +
                   $"\tKpId: {KpId}\n" +
                   $"\tKpScore: {KpScore}\n" +
                   $"\tSvScore: {SvScore}\n" +
                   $"\tKeyPhraseBegin: {KeyPhraseBegin}\n" +
                   $"\tKeyPhraseBeginInFrames: {KeyPhraseBeginInFrames}\n" +
                   $"\tKeyPhraseEnd: {KeyPhraseEnd}\n" +
                   $"\tKeyPhraseEndInFrames: {KeyPhraseEndInFrames}\n" +
                   $"\tOnsetBufferBegin: {OnsetBufferBegin}\n" +
                   $"\tOnsetBufferBeginInFrames: {OnsetBufferBeginInFrames}\n" +
                   $"\tOnsetBufferEnd: {OnsetBufferEnd}\n" +
                   $"\tOnsetBufferEndInFrames: {OnsetBufferEndInFrames}\n" +
                   $"\tOnsetBufferDiscontinuous: {OnsetBufferDiscontinuous}\n" +
                   $"\tDiscontinuityDetected: {DiscontinuityDetected}";
        }
    }
}
