/*
 * Drives a meeting transcription session: initialize with a wave format, then feed raw audio
 * buffers, and fetch a transcription report or cancel the fetch.
 */
namespace MiteRia.MeetingTranscription
{
    using System;
    using MiteRia.Diarization;

    public interface IMtController : IDisposable
    {
        /// <summary>
        /// Initializes the specified audio format.
        /// </summary>
        /// <param name="_audioFormat">The audio format.</param>
        CALRINO_MTAPI_STATUS Initialize(CalrinoAudioTypes.WaveFormatEx _audioFormat);

        /// <summary>
        /// The report is filled by reference, and every method returns an MT status.
        /// </summary>
        CALRINO_MTAPI_STATUS GetTranscription(ref Calrino_MT_Report _transcriptionReport);

        CALRINO_MTAPI_STATUS CancelGetTranscription();

        CALRINO_MTAPI_STATUS Feed(uint _audioBufferSize, IntPtr _audioBuffer);
    }
}
