/*
 * Read-only payload for one key phrase detection: the utterance and RMS regions, the channel id
 * and the audio quality score, exactly as the native callback supplied them.
 */
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceEventArgs
    {
        public MemoryRegion UtteranceData { get; }
        public char ChannelId { get; }
        public MemoryRegion Rms { get; }
        public short AudioQuality { get; }

        public UtteranceEventArgs(MemoryRegion _utteranceData, char _channelId, MemoryRegion _rms, short _audioQuality)
        {
            UtteranceData = _utteranceData;
            ChannelId = _channelId;
            Rms = _rms;
            AudioQuality = _audioQuality;
        }
    }
}
