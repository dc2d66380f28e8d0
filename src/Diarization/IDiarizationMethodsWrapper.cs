/*
 * Bool-returning counterpart of the raw diarization methods with no handle parameter: init with
 * parameters and an event handler, then feed samples and read the output format.
 */
namespace MiteRia.Diarization
{
    using System;

    public interface IDiarizationMethodsWrapper : IDisposable
    {
        bool DiarizationPipelineInit(
            DiarizationTypes.DiarizationParameters _params,
            IDiarizationModuleEventHandler _eventHandler);

        bool Process(
            IntPtr _input,
            int _inputSamplesCount);

        /// <summary>
        /// The format is filled by ref, and the bool tells whether it was read.
        /// </summary>
        bool GetOutputFormat(
            ref MiteRia.MeetingTranscription.MeetingTranscriptionAudioFormat _format);
    }
}
