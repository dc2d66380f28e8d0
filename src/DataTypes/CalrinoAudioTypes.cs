namespace CalrinoAudioTypes
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Result codes of the client (voice assistant) API; they travel back to the client as the
    /// call's return value.
    /// </summary>
    public enum eAudioErrorCodes : uint
    {
        AUDIO_SUCCESS = 0,
        AUDIO_ERROR_OTHER = 1,
        AUDIO_ERROR_INVALID_ARGUMENT = 2,
        AUDIO_ERROR_INTERNAL_ERROR = 3,
        AUDIO_ERROR_PENDING = 4,
        AUDIO_ERROR_HARDWARE_NOT_ENABLED = 5,
        AUDIO_ERROR_FEATURE_NOT_AVAILABLE = 6,
        AUDIO_ERROR_NOTIFICATIONS_ARE_DISABLED = 7,
        AUDIO_ERROR_STREAM_SESSION_NOT_STARTED = 8,
        AUDIO_ERROR_MISSING_QUERY_FUNCTION_CALL = 9,
        AUDIO_ERROR_UNKNOWN_DETECTION_MODE = 10,
        AUDIO_ERROR_NO_MODEL = 11,
        AUDIO_ERROR_LANGUAGE_MISMATCH = 12,
        AUDIO_ERROR_MICROPHONE_MUTED = 13,
        AUDIO_ERROR_MICROPHONE_INACCESSIBLE = 14,
        AUDIO_ERROR_PP_CLIENT_ERROR = 15,
        AUDIO_ERROR_RAW_CLIENT_ERROR = 16,
        AUDIO_ERROR_ENDPOINT_MIGRATION = 17,
        AUDIO_ERROR_CONNETION_LOST = 18,
        AUDIO_ERROR_ASSISTANT_NOT_SUBSCRIBED = 19,
        AUDIO_ERROR_INTERFACE_VERSION_TOO_LOW = 20,
        AUDIO_ERROR_INTERFACE_VERSION_TOO_HIGH = 21,
        AUDIO_ERROR_CALL_NOT_SUPPORTED_IN_MVA_MODE = 22
    }

    /// <summary>
    /// Result of reading the WoV setup from the settings storage.
    /// </summary>
    public enum eWoVSetupErrorCodes : uint
    {
        WOV_SETUP_SUCCESS = 0,
        WOV_SETUP_ERROR_INVALID_VALUE = 1,
        WOV_SETUP_ERROR_OTHER = 2
    }

    /// <summary>
    /// Flags the client gets with a detection event about the buffered audio.
    /// </summary>
    [System.Flags]
    public enum eIntelAudioBufferWarrningFlags : uint
    {
        None = 0,
        OnsetBufferOverflow = 1,
        StreamDiscontinuity = 2
    }

    /// <summary>
    /// WAVEFORMATEX: the audio format of a stream, as the Windows audio API lays it out.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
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
