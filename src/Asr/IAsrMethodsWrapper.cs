namespace MiteRia.Asr
{
    using System;
    using MeetingTranscription;

    /// <summary>
    /// Interface for wrapper around AsrMethods.
    /// </summary>
    public interface IAsrMethodsWrapper : IDisposable
    {
        /// <summary>
        /// Initializes asr module by calling AsrInitializeModule API.
        /// </summary>
        /// <param name="_format">Audio format.</param>
        /// <returns>True if AsrInitializeModule call succeeded, else false.</returns>
        bool AsrInitializeModule(MeetingTranscriptionAudioFormat _format);

        /// <summary>
        /// Pushes audio data to the ASR callback by calling AsrPushData API.
        /// </summary>
        /// <param name="_buffer">Audio buffer to be pushed for on-line recognition.</param>
        /// <param name="_nSamples">Amount of samples in buffer.</param>
        /// <param name="_speakerId">SpeakerId value.</param>
        /// <param name="_firstFrameId">Raising time of the first audio frame in the whole stream.</param>
        /// <returns>True if AsrPushData call succeeded, else false.</returns>
        bool AsrPushData(IntPtr _buffer, uint _nSamples, uint _speakerId, ulong _firstFrameId);

        /// <summary>
        /// This function sets a callback for providing recognition results by calling AsrSetCallback API.
        /// </summary>
        /// <param name="_callback">Callback function for returning results of recognition.</param>
        /// <returns>True if AsrSetCallback call succeeded, else false.</returns>
        bool AsrSetCallback(AsrTypes.AsrApiResultCallback _callback);

        /// <summary>
        /// This function initiates releasing resources in ASR by calling AsrFlush API.
        /// </summary>
        /// <returns>True if AsrFlush call succeeded, else false.</returns>
        bool AsrFlush();
    }
}
