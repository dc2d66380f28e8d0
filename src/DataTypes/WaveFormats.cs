using System.Runtime.InteropServices;

namespace CalrinoAudioTypes
{
    /// <summary>
    /// The Windows WAVEFORMATEX header of a PCM stream, packed as the audio APIs read it (18
    /// bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WaveFormatEx
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;

        public override string ToString()
        {
            return string.Format("Format tag: {0}, channels: {1}, samples per second: {2}, average bytes per second: {3}, block align: {4}, bits per sample: {5}, extra size: {6}",
                wFormatTag, nChannels, nSamplesPerSec, nAvgBytesPerSec, nBlockAlign, wBitsPerSample, cbSize);
        }
    }

    /// <summary>
    /// The Windows WAVEFORMATEXTENSIBLE: the header followed by the valid bits, the channel mask
    /// and the sub format (40 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WaveFormatExtensible
    {
        public WaveFormatEx Format;
        public ushort Samples;
        public uint dwChannelMask;
        public System.Guid SubFormat;

        public override string ToString()
        {
            return string.Format("{0}, samples: {1}, channel mask: 0x{2:X}, sub format: {3}", Format, Samples, dwChannelMask, SubFormat);
        }
    }
}
