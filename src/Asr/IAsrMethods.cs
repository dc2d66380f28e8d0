namespace MiteRia.Asr
{
    using System;
    using MeetingTranscription;
    using MiteRia.ControlModuleWrapper;

    /// <summary>
    /// Interface for declaring methods from ASR module.
    /// </summary>
    public interface IAsrMethods : IDisposable
    {
        /// <summary>
        /// This function creates an instance of AsrModule.
        /// </summary>
        /// <param name="_asrModule">Wrapper that will hold a pointer to the instance of AsrModule.</param>
        /// <param name="_format">Audio format.</param>
        /// <param name="_logger">Logger for native code.</param>
        /// <returns>AsrStatusCode_AR_E_SUCCESS - function succeeded.
        /// AsrStatusCode_AR_E_ALREADY_INITIALIZED - function was already called and AsrModule wasn't released.
        /// AsrStatusCode_AR_E_INVALID_ARG - _asrModule pointer wasn't NULL or wrong solution was used.
        /// AsrStatusCode_AR_E_FEATURE_DISABLED - ASR feature is disabled.
        /// </returns>
        int AsrInitializeModule(ref IntPtr _asrModule, MeetingTranscriptionAudioFormat _format, AsLoggerSafeHandle _logger);

        /// <summary>
        /// This function releases AsrModule.
        /// </summary>
        /// <param name="_asrModule">AsrModule to be released.</param>
        /// <returns>AsrStatusCode_AR_E_SUCCESS - function succeeded.
        /// AsrStatusCode_AR_E_INVALID_ARG - _asrModule was NULL or wrong solution was used.
        /// </returns>
        int AsrReleaseModule(ref IntPtr _asrModule);

        /// <summary>
        /// This function pushes audio buffers for ASR processing.
        /// It shall be called after successful AsrInitializeModule() and AsrSetCallback.
        /// For correct playback of the resulting audio, data must be pushed in chunks of a length
        /// that is a multiple of 10ms.
        /// </summary>
        /// <param name="_asrModule">Pointer to instance of class implementing the asr module.</param>
        /// <param name="_buffer">Audio buffer to be pushed for on-line recognition.</param>
        /// <param name="_nSamples">Amount of samples in buffer.</param>
        /// <param name="_speakerId">SpeakerId value.</param>
        /// <param name="_firstFrameId">Raising time of the first audio frame in the whole stream.</param>
        /// <returns>AsrStatusCode_AR_E_SUCCESS - function succeeded.
        /// AsrStatusCode_AR_E_BUSY - the module is in busy state (eg. flushing), data were not accepted.
        /// AsrStatusCode_AR_E_EXCEEDED_MAX_INSTANCES - the maximal number of instances was reached, data were not accepted.
        /// AsrStatusCode_AR_E_INVALID_ARG - _asrModule, _buffer or _callback were NULL or wrong solution was used or
        /// below parameters were not aligned with values from const.txt
        /// _nSamples is out of range of MEETING_TRANSCRIPTION_MIN_PUSH_SAMPLES & ASR_MAX_PUSH_SAMPLES.
        /// AsrStatusCode_AR_E_NOT_READY - the AsrModule had not been created or AsrSetCallback had not been called.
        /// AsrStatusCode_AR_E_OPERATION_TIMEOUT - new buffer couldn't be pushed to ASR module,
        /// because timeout for waiting on free space in buffer elapsed.
        /// AsrStatusCode_AR_E_FEATURE_DISABLED - ASR feature is disabled.
        /// </returns>
        int AsrPushData(IntPtr _asrModule, IntPtr _buffer, uint _nSamples, uint _speakerId, ulong _firstFrameId);

        /// <summary>
        /// This function sets a callback for providing recognition results.
        /// The callback needs to be set after successful call to AsrInitializeModule() and before AsrPushData().
        /// </summary>
        /// <param name="_asrModule">Pointer to instance of class implementing the asr module.</param>
        /// <param name="_callback">Callback function for returning results of recognition.</param>
        /// <returns>AsrStatusCode_AR_E_SUCCESS - function succeeded.
        /// AsrStatusCode_AR_E_NOT_READY - the AsrModule had not been created.
        /// AsrStatusCode_AR_E_INVALID_ARG - _asrModule was NULL or _callback was NULL or wrong solution was used.
        /// AsrStatusCode_AR_E_FEATURE_DISABLED - ASR feature is disabled.
        /// </returns>
        int AsrSetCallback(IntPtr _asrModule, AsrTypes.AsrApiResultCallback _callback);

        /// <summary>
        /// This function initiates releasing resources in ASR. It may be released immediately or
        /// only after processing pushed data first, it all depends on the implementation;
        /// "flush" in the name refers to flushing existing queue of recognizers
        /// and returning to their initial state.
        /// After AsrFlush() it is possible to push data to continue recognition.
        /// </summary>
        /// <param name="_asrModule">Pointer to instance of class implementing the asr module.</param>
        /// <returns>AsrStatusCode_AR_E_SUCCESS - function succeeded.
        /// AsrStatusCode_AR_E_INVALID_ARG - _asrModule was NULL or wrong solution was used.
        /// AsrStatusCode_AR_E_FEATURE_DISABLED - ASR feature is disabled.
        /// </returns>
        int AsrFlush(IntPtr _asrModule);

        /// <summary>
        /// Get Build Version of the ASR module (library).
        /// </summary>
        /// <returns>Build version (pointer to AsrPublicBuildVersion structure).</returns>
        IntPtr GetAsrModuleBuildVersion();

        /// <summary>
        /// Get API Version of the ASR module (library).
        /// </summary>
        /// <param name="_major">Major version of ASR module.</param>
        /// <param name="_minor">Minor version of ASR module.</param>
        void GetAsrModuleApiVersion(ref uint _major, ref uint _minor);
    }
}
