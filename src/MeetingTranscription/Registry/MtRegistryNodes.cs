/*
 * Registry value names that MtRegistryController reads to locate the SID, transcription and
 * diarization libraries and the SID config.
 */
namespace MiteRia.MeetingTranscription.Registry
{
    public class MtRegistryNodes
    {
        public const string SidDllPathName = "SidDllPath";
        public const string SidConfigPathName = "SidConfigPath";
        public const string TranscriptionDllPathName = "TranscriptionDllPath";
        public const string DiarizationDllPathName = "DiarizationDllPath";
    }
}
