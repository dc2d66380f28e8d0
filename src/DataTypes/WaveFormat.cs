/*
 * Holds a PCM format's channel count, container size, bits per sample and sample rate. From these
 * it derives the block alignment and the byte rate, which turn buffer sizes into durations and
 * fill a native WAVEFORMATEX.
 */
namespace MiteRia.DataTypes
{
    /// <summary>
    /// PCM audio format with the sizes the streaming code computes from it.
    /// </summary>
    public class WaveFormat
    {
        public WaveFormat(uint _channels, ushort _containerSize, uint _sampleRate = 16000)
        {
            Channels = _channels;
            ContainerSize = _containerSize;
            // This constructor has no separate valid-bits value, so bits per sample is set equal
            // to the container size.
            BitsPerSample = _containerSize;
            SampleRate = _sampleRate;
        }

        public WaveFormat(CalrinoAudioTypes.WaveFormatEx _format)
        {
            Channels = _format.nChannels;
            // Gives the container bits per channel; for example, a block align of 8 with 2
            // channels gives 8*8/2 = 32. A zero channel count divides by 1 instead of throwing.
            ContainerSize = (ushort)(_format.nBlockAlign * 8 / (_format.nChannels == 0 ? 1 : _format.nChannels));
            BitsPerSample = _format.wBitsPerSample;
            SampleRate = _format.nSamplesPerSec;
        }

        public uint Channels { get; set; }
        public ushort ContainerSize { get; set; }
        public uint BitsPerSample { get; set; }
        public uint SampleRate { get; set; }

        /// <summary>
        /// Uses integer math: 2 channels of 16-bit containers give 4 bytes per frame, which at
        /// 16000 Hz is 64000 bytes per second.
        /// </summary>
        public uint BlockAlign => Channels * ContainerSize / 8;

        public uint AverageBytesPerSecond => SampleRate * BlockAlign;

        public int BytesToMs(uint _bytes)
        {
            // The bytes are widened to ulong so that multiplying by 1000 cannot overflow; for
            // example, 6400 bytes at 64000 bytes/s give 100 ms. A zero byte rate throws
            // DivideByZeroException.
            return (int)((ulong)_bytes * 1000 / AverageBytesPerSecond);
        }

        public CalrinoAudioTypes.WaveFormatEx ToWaveFormatEx()
        {
            // Format tag 1 is WAVE_FORMAT_PCM. nBlockAlign and nAvgBytesPerSec come from the
            // derived properties, not from the values originally read.
            return new CalrinoAudioTypes.WaveFormatEx
            {
                wFormatTag = 1,
                nChannels = (ushort)Channels,
                nSamplesPerSec = SampleRate,
                nAvgBytesPerSec = AverageBytesPerSecond,
                nBlockAlign = (ushort)BlockAlign,
                wBitsPerSample = (ushort)BitsPerSample
            };
        }

        public override string ToString()
        {
            return $"\tChannels: {Channels}\n\tSample rate: {SampleRate}\n\tBits per sample: {BitsPerSample}\n\tContainer size: {ContainerSize}";
        }
    }

    /// <summary>
    /// The 16 kHz format speech streams use.
    /// </summary>
    public class SpeechFormat : WaveFormat
    {
        public SpeechFormat(uint _channels, ushort _containerSize) : base(_channels, _containerSize)
        {
        }
    }
}
