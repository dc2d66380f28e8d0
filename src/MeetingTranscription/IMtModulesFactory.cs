/*
 * Creates the three module wrappers a meeting transcription feature holds: diarization, speaker
 * recognition and speech recognition.
 */
namespace MiteRia.MeetingTranscription
{
    using MiteRia.Diarization;
    using MiteRia.Sid;
    using MiteRia.Asr;

    public interface IMtModulesFactory
    {
        IDiarizationMethodsWrapper CreateDiarizationMethodsWrapper();

        ISidMethodsWrapper CreateSidMethodsWrapper();

        IAsrMethodsWrapper CreateAsrMethodsWrapper();
    }
}
