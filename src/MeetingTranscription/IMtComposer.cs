namespace MiteRia.MeetingTranscription
{
    using System;
    using static MiteRia.Sid.SidTypes;

    /// <summary>
    /// Combines SID reports and ASR utterances into a transcription that clients collect with
    /// GetTranscription. The ASR report carries a native pointer to the utterance and the range of
    /// frames it covers, and the speaker number comes with it. GetTranscription fills the report
    /// only when it returns true.
    /// </summary>
    public interface IMtComposer : IDisposable
    {
        /// <summary>
        /// speaker recognition (sid) module report. 
        /// </summary>
        /// <param name="_sidResult">The _sid result.</param>
        void SidReport(SidResult _sidResult);

        /// <summary>
        /// Automatic speech recognition (asr) module report.
        /// </summary>
        /// <param name="_utterance">The utterance.</param>
        /// <param name="_speakerId">The speaker identifier.</param>
        /// <param name="_firstFrameId">The first frame identifier.</param>
        /// <param name="_lastFrameId">The last frame identifier.</param>
        void AsrReport(IntPtr _utterance, uint _speakerId, ulong _firstFrameId, ulong _lastFrameId);

        /// <summary>
        /// Gets the transcription.
        /// </summary>
        /// <param name="_report">The report.</param>
        bool GetTranscription(ref Calrino_MT_Report _report);

        /// <summary>
        /// Releases a GetTranscription call that is waiting.
        /// </summary>
        void CancelGetTranscription();
    }
}
