namespace MiteRia.MeetingTranscription.Registry
{
    /// <summary>
    /// IMT registry controller
    /// </summary>
    public interface IMtRegistryController
    {
        /// <summary>
        /// Gets the sid dll path.
        /// </summary>
        string GetSidDllPath();
        /// <summary>
        /// Gets the sid configuration path.
        /// </summary>
        string GetSidConfigPath();
        /// <summary>
        /// Gets the transcription dll path.
        /// </summary>
        string GetTranscriptionDllPath();
        /// <summary>
        /// Gets the diarization dll path.
        /// </summary>
        string GetDiarizationDllPath();
    }
}
