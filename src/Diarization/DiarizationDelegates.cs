/*
 * Declares the managed signatures of the entry points exported by the native diarization module,
 * which DiarizationMethods binds by export name and calls through; each parameter order and type
 * must match the native export exactly.
 */
namespace MiteRia.Diarization
{
    using MiteRia.ControlModuleWrapper;
    using MiteRia.MeetingTranscription.RPC;
    using System;

    public class DiarizationDelegates
    {
        /// <summary>
        /// The handle is passed by ref so the native init can write the new pipeline handle back
        /// into the caller's variable.
        /// </summary>
        public delegate DiarizationTypes.DiarizationReturnValue DiarizationPipelineInitDelegate(ref IntPtr _handle, DiarizationTypes.DiarizationParameters _params, DiarizationEventHandlerSafeHandle _eventHandler, AsLoggerSafeHandle _logger);
        public delegate DiarizationTypes.DiarizationReturnValue ProcessDelegate(IntPtr _handle, IntPtr _input, Int32 _inputSamplesCount);
        public delegate DiarizationTypes.DiarizationReturnValue DiarizationPipelineReleaseDelegate(ref IntPtr _handle);
        public delegate void GetDiarizationModuleApiVersionDelegate(ref UInt32 _major, ref UInt32 _minor);
        public delegate IntPtr GetDiarizationModuleBuildVersionDelegate();
        public delegate MiteRia.MeetingTranscription.MeetingTranscriptionAudioFormat GetOutputFormatDelegate(IntPtr _handle);
    }
}
