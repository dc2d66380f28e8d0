namespace MiteRia.MeetingTranscription
{
    /// <summary>
    /// Enum for  MeetingTranscription Data Type
    /// supported data types for Meeting transcription
    /// </summary>
    public enum MeetingTranscriptionDataType
    {
        /// <summary>
        /// Four bytes per sample.
        /// </summary>
        SAMPLE_FLOAT32,         // float 4-byte per sample
        /// <summary>
        /// Two bytes per sample.
        /// </summary>
        SAMPLE_INT16,           // int16 2-bytes per sample
    }

    /// <summary>
    /// Audio format a module expects.
    /// </summary>
    public struct MeetingTranscriptionAudioFormat
    {   
        /// <summary>
        /// Sets the sample size: 4 bytes for float32 and 2 for int16.
        /// </summary>
        public MeetingTranscriptionDataType DataType;
        /// <summary>
        /// Samples per second for each channel.
        /// </summary>
        public int SamplingRate;
        /// <summary>
        /// Number of interleaved channels.
        /// </summary>
        public int NChannels;
    }
   
}
