/*
 * Forwards each diarization result to the ASR module. The segment's audio buffer, its sample
 * count, its speaker id and the segment start are pushed through the ASR wrapper, and the
 * recognized text later reaches the composer through the AsrReport callback that MtController
 * registers.
 */
using MiteRia.Asr;
using MiteRia.Diarization;
using static MiteRia.Diarization.DiarizationTypes;
using MiteRia.Logger;

namespace MiteRia.MeetingTranscription
{
    public class AsrDiarizationCallbackProcessor : IDiarizationCallbackProcessor
    {
        IAsrMethodsWrapper m_asrWrapper;

        public AsrDiarizationCallbackProcessor(IAsrMethodsWrapper _asrWrapper)
        {
            m_asrWrapper = _asrWrapper;
        }

        public void HandleCallback(DiarizationModuleResult _diarizationResult)
        {
            m_asrWrapper.AsrPushData(_diarizationResult.AudioBuffer, (uint)_diarizationResult.NSamples, _diarizationResult.SpeakerId, _diarizationResult.Segment.Start);

            AudioServiceLogger.Instance.LogInfoMessage($"Diarization result pushed to asr module.", ServiceLogComponentsMask.AudioService);
        }
    }
}
