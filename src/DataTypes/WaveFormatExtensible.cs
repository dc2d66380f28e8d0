using System.Runtime.InteropServices;

namespace CalrinoAudioTypes
{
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
            return string.Format("Format tag: {0}, channels: {1}, samples per second: {2}, bits per sample: {3}, samples: {4}, channel mask: 0x{5:X}, sub format: {6}",
                Format.wFormatTag, Format.nChannels, Format.nSamplesPerSec, Format.wBitsPerSample, Samples, dwChannelMask, SubFormat);
        }
    }
}
