namespace MiteRia.MeetingTranscription.Feature
{
    /// <summary>
    /// Meeting Transcription of interface Feature Builder
    /// </summary>
    public interface IMeetingTranscriptionFeatureBuilder
    {
        /// <summary>
        /// Builds the specified meeting transcription feature.
        /// </summary>
        /// <param name="_mtFeature">The mt feature.</param>
        /// <returns>true on success,  false otherwise</returns>
        bool Build(IMeetingTranscriptionFeature _mtFeature);
    }
}
