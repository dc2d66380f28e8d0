/*
 * Passes each diarization segment to the SID module for speaker identification and forwards the
 * result to the composer. The composer keeps the latest recognized speaker and stamps it on
 * transcription reports.
 */
using MiteRia.Diarization;
using static MiteRia.Diarization.DiarizationTypes;
using MiteRia.Logger;
using MiteRia.Sid;
using static MiteRia.Sid.SidTypes;

namespace MiteRia.MeetingTranscription
{
    public class SidDiarizationCallbackProcessor : IDiarizationCallbackProcessor
    {
        ISidMethodsWrapper m_sidWrapper;
        IMtComposer m_mtComposer;

        public SidDiarizationCallbackProcessor(ISidMethodsWrapper _sidWrapper, IMtComposer _composer)
        {
            m_sidWrapper = _sidWrapper;
            m_mtComposer = _composer;
        }

        public void HandleCallback(DiarizationModuleResult _diarizationResult)
        {
            SidResult result = new SidResult();

            // Size is in bytes, with each sample taken as a 4-byte float; for example, 1600
            // samples gives 6400.
            SidAudioBufferView audioBuffer = new SidAudioBufferView()
            {
                Data = _diarizationResult.AudioBuffer,
                Size = (uint)_diarizationResult.NSamples * 4 // 4 bytes float
            };

            m_sidWrapper.Identify(ref audioBuffer, ref result);

            // The result is reported even when no speaker was recognized, and in that case
            // SidReport only logs a warning.
            m_mtComposer.SidReport(result);

            AudioServiceLogger.Instance.LogInfoMessage($"Diarization result pushed to sid module.", ServiceLogComponentsMask.AudioService);
        }
    }
}
