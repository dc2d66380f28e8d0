namespace MiteRia.Detector
{
    using CalrinoAudioTypes;

    /// <summary>
    /// Fixed values of the detector feature.
    /// </summary>
    public static class DetectorConstants
    {
        /// <summary>
        /// Size of the payload buffer in Calrino_Detector_Engine_Status.
        /// </summary>
        public const int MaxEnginePayloadSize = 1024;

        /// <summary>
        /// Discontinuous capture packets tolerated in a row before the stream counts as broken.
        /// </summary>
        public const uint MaxDiscontinuedChunks = 10;

        /// <summary>
        /// The capture format software detectors verify: 16 kHz, mono, 16-bit PCM.
        /// </summary>
        public static WaveFormatEx SwDetectorWaveFormatEx { get; } = new WaveFormatEx
        {
            wFormatTag = 1,
            nChannels = 1,
            nSamplesPerSec = 16000,
            nAvgBytesPerSec = 32000,
            nBlockAlign = 2,
            wBitsPerSample = 16,
            cbSize = 0
        };
    }
}
