using System.Runtime.InteropServices;

namespace CalrinoAudioTypes
{
    /// <summary>
    /// Format of a PCM audio stream, laid out as the Windows WAVEFORMATEX structure (18 bytes).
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
    }
}
