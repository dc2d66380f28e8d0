namespace MiteRia.MeetingTranscription.RPC
{

    using System;

    /// <summary>
    /// Transcription calls made through the remote call layer. Initialize must be called with the
    /// audio format before Feed, and Init must be called before any other method. The feed size is
    /// in bytes of the buffer that the caller owns. GetTranscriptionDataAsync blocks until a report
    /// is ready or until CancelGetTranscriptionDataAsync releases it.
    /// </summary>
    public interface IRpcMtProxy : IDisposable
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Init();

        /// <summary>
        /// get Apiversion.
        /// </summary>
        CALRINO_MTAPI_STATUS GetApiVersion(ref uint _major, ref uint _minor);

        /// <summary>
        /// Initializes the specified _audio format.
        /// </summary>
        /// <param name="_audioFormat">The audio format.</param>
        CALRINO_MTAPI_STATUS Initialize(CalrinoAudioTypes.WaveFormatEx _audioFormat);

        /// <summary>
        /// Gets the transciption data asynchronous.
        /// </summary>
        /// <param name="_transcriptionReport">The transcription report.</param>
        CALRINO_MTAPI_STATUS GetTranscriptionDataAsync(ref Calrino_MT_Report _transcriptionReport);
        
        /// <summary>
        /// Cancels the get transcription data asynchronous.
        /// </summary>
        CALRINO_MTAPI_STATUS CancelGetTranscriptionDataAsync();

        /// <summary>
        /// Feeds the specified audio buffer size.
        /// </summary>
        /// <param name="_audioBufferSize">Size of the audio buffer.</param>
        /// <param name="_audioBuffer">The audio buffer.</param>
        CALRINO_MTAPI_STATUS Feed(uint _audioBufferSize, IntPtr _audioBuffer);
    }
}
