/*
 * Raw entry points of a diarization pipeline that runs through an IntPtr handle. Init fills the
 * handle, Process and GetOutputFormat take it, and release takes it back by reference.
 */
namespace MiteRia.Diarization
{
    using MeetingTranscription;
    using ControlModuleWrapper;
    public interface IDiarizationMethods : System.IDisposable
    {
        /// <summary>
        /// The event handler and logger cross as safe handles, and the new pipeline handle comes
        /// back through the ref parameter.
        /// </summary>
        DiarizationTypes.DiarizationReturnValue DiarizationPipelineInit(
            ref System.IntPtr _handle,
            DiarizationTypes.DiarizationParameters _params,
            DiarizationEventHandlerSafeHandle _event_handler,
            AsLoggerSafeHandle _logger);

        DiarizationTypes.DiarizationReturnValue Process(
            System.IntPtr _handle,
            System.IntPtr _input,
            int _inputSamplesCount);
        
        /// <summary>
        /// Takes the handle by ref, as init does, so the caller's own variable is passed rather
        /// than a copy.
        /// </summary>
        void DiarizationPipelineRelease(ref System.IntPtr _handle);

        void GetDiarizationModuleApiVersion(
            ref uint _major,
            ref uint _minor);

        /// <summary>
        /// The build version comes back as a native pointer, not a managed string.
        /// </summary>
        System.IntPtr GetDiarizationModuleBuildVersion();

        MeetingTranscriptionAudioFormat GetOutputFormat(System.IntPtr _handle);
    }
}
