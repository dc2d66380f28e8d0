/*
 * Wires the meeting transcription pipeline together. Audio passed to Feed goes to the diarization
 * module, and an event handler dispatches its per-segment results to the ASR processor and, when
 * SID is configured, to the SID processor. ASR results come back through the composer's AsrReport
 * callback and are read out with GetTranscription. Initialize must succeed before Feed is
 * accepted. It initializes diarization, reads its output format, initializes ASR with that format,
 * registers the callback and allocates the SID engine, stopping at the first step that fails. Each
 * method reports only success or generic failure.
 */
using MiteRia.Asr;
using static MiteRia.Asr.AsrTypes;
using MiteRia.Diarization;
using static MiteRia.Diarization.DiarizationTypes;
using MiteRia.Logger;
using MiteRia.Sid;
using static MiteRia.Sid.SidTypes;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.MeetingTranscription
{
    public class MtController : IMtController, IDisposable
    {
        IDiarizationMethodsWrapper m_diarizationWrapper;
        IAsrMethodsWrapper m_asrWrapper;
        private IDiarizationModuleEventHandler m_diarizationEventHandler;
        private IMtComposer m_mtComposer;
        AsrApiResultCallback m_asrCallback = null; // Field used to ensure that delegate object used in AsrSetCallback will be not deleted by garbage collector.
        ISidMethodsWrapper m_sidWrapper;
        /// <summary>
        /// Bytes per input sample, set from the input format's bit depth in Initialize; Feed uses
        /// it to turn a byte count into a sample count.
        /// </summary>
        int m_bytesPerSample;
        /// <summary>
        /// Gates Feed and makes a second Initialize call fail.
        /// </summary>
        bool m_initialized;
        bool m_disposed;

        public MtController(IDiarizationMethodsWrapper _diarizationWrapper, IAsrMethodsWrapper _asrWrapper, IMtComposer _mtComposer,
            IDiarizationCallbackProcessor _asrCallbackProcessor,
            ISidMethodsWrapper _sidWrapper, IDiarizationCallbackProcessor _sidCallbackProcessor)
        {
            m_diarizationWrapper = _diarizationWrapper;
            m_asrWrapper = _asrWrapper;
            // The controller creates this handler itself, which is why Dispose releases it; the
            // wrappers and the composer come from the caller and are not disposed here.
            m_diarizationEventHandler = new DiarizationModuleEventHandler();
            m_mtComposer = _mtComposer;
            m_sidWrapper = _sidWrapper;
            m_bytesPerSample = 0;
            m_initialized = false;
            m_disposed = false;

            // The ASR processor is always registered. The SID processor is added only when both
            // the SID wrapper and its processor are supplied, matching the null check Initialize
            // makes before allocating the SID engine.
            m_diarizationEventHandler.AddHandler(_asrCallbackProcessor);
            if (m_sidWrapper != null && _sidCallbackProcessor != null) // Sid module is not mandatory.
            {
                m_diarizationEventHandler.AddHandler(_sidCallbackProcessor);
            }
        }

        #region IDisposable
        public void Dispose()
        {
            if (!m_disposed)
            {
                m_diarizationEventHandler.Dispose();
                m_disposed = true;
            }
        }
        #endregion IDisposable

        public CALRINO_MTAPI_STATUS Initialize(CalrinoAudioTypes.WaveFormatEx _audioFormat)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", ServiceLogComponentsMask.AudioService);

            DiarizationTypes.DiarizationParameters parameters = new DiarizationTypes.DiarizationParameters()
            {
                InputChannelCount = _audioFormat.nChannels,
                SamplingRate = (int)_audioFormat.nSamplesPerSec,
            };
            // Each later step runs only if every earlier one succeeded, so the first failure skips
            // the rest and gives generic failure.
            var success = !m_initialized;

            if (!success)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Meeting transcription modules already initialized.", ServiceLogComponentsMask.AudioService);
            }

            if (success)
            {
                success = m_diarizationWrapper.DiarizationPipelineInit(parameters, m_diarizationEventHandler);
            }

            MeetingTranscriptionAudioFormat diarizationOutputFormat = new MeetingTranscriptionAudioFormat();
            if (success)
            {
                // The diarization output format, not the input format, drives ASR initialization
                // and the SID sample rate, because both consume diarization's output.
                success = m_diarizationWrapper.GetOutputFormat(ref diarizationOutputFormat);
            }

            if (success)
            {
                success = m_asrWrapper.AsrInitializeModule(diarizationOutputFormat);
                // Taken from the input format because Feed receives raw input audio; for example,
                // wBitsPerSample 16 gives 2 and 24 gives 3.
                m_bytesPerSample = _audioFormat.wBitsPerSample / 8;
            }

            if (success)
            {
                m_asrCallback = m_mtComposer.AsrReport;
                success = m_asrWrapper.AsrSetCallback(m_asrCallback);
                // The flag is set at this step, so from here on Feed is accepted and any later
                // Initialize call is refused.
                m_initialized = true;
            }

            if (success && m_sidWrapper != null)
            {
                var sidAudioCapabilities = new SidAudioFormatCapabilities()
                {
                    AudioSampleRate = diarizationOutputFormat.SamplingRate,
                };

                // Skipped entirely when no SID wrapper was supplied, which leaves success as it
                // was.
                success = m_sidWrapper.AllocateEngine(ref sidAudioCapabilities);
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Exit, status: {success}.", ServiceLogComponentsMask.AudioService);
            if (!success)
            {
                return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
            }
            else
            {
                return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_SUCCESS;
            }
        }

        public CALRINO_MTAPI_STATUS GetTranscription(ref Calrino_MT_Report _transcriptionReport)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", ServiceLogComponentsMask.AudioService);

            CALRINO_MTAPI_STATUS status = CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_SUCCESS;

            // Blocks inside the composer until a report arrives or the wait is cancelled; a
            // cancelled wait with nothing queued maps to generic failure.
            if (!m_mtComposer.GetTranscription(ref _transcriptionReport))
            {
                status = CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Exit, status: {status}.", ServiceLogComponentsMask.AudioService);
            return status;
        }

        public CALRINO_MTAPI_STATUS CancelGetTranscription()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", ServiceLogComponentsMask.AudioService);
            // The waiting reader is released first, and the returned status reflects only whether
            // the ASR flush succeeded.
            m_mtComposer.CancelGetTranscription();
            var status = m_asrWrapper.AsrFlush() ? CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_SUCCESS : CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
            AudioServiceLogger.Instance.LogInfoMessage($"Exit, status: {status}.", ServiceLogComponentsMask.AudioService);

            return status;
        }

        public CALRINO_MTAPI_STATUS Feed(uint _audioBufferSize, IntPtr _audioBuffer)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", ServiceLogComponentsMask.AudioService);
            var success = m_initialized;
            if (!success)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Not all required modules are initialized.", ServiceLogComponentsMask.AudioService);
            }

            if (success)
            {
                // The sample count is bytes divided by bytes per sample, with every channel's
                // samples counted together; for example, 3200 bytes of 16-bit audio gives 1600.
                // Integer division drops a trailing partial sample.
                success = m_diarizationWrapper.Process(_audioBuffer, (int)_audioBufferSize / m_bytesPerSample);
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Exit, status: {success}.", ServiceLogComponentsMask.AudioService);

            if (!success)
            {
                return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
            }
            else
            {
                return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_SUCCESS;
            }
        }

    }
    #region Structures
    /// <summary>
    /// Report handed to RPC callers, holding the speaker and enrolled ids, the first and last frame
    /// ids from ASR, and the text, which is marshalled as an ANSI string pointer when the struct
    /// crosses to native code. The composer leaves TranscriptionAccuracy at 0.
    /// </summary>
    public struct Calrino_MT_Report
    {
        public uint SpeakerID;
        public Guid EnrolledSpeakerID;
        public uint TranscriptionStart10ms;
        public uint TranscriptionEnd10ms;
        [MarshalAs(UnmanagedType.LPStr)] public string Transcription;
        public float TranscriptionAccuracy;

        public override string ToString()
        {
            // The transcription text is left out, so log lines carry only ids, frame values and
            // accuracy.
            return $"Speaker ID: {SpeakerID}" +
                $"Enrolled Speaker ID: {EnrolledSpeakerID} " +
                $"Transcription Start 10ms: {TranscriptionStart10ms} " +
                $"Transcription End 10ms: {TranscriptionEnd10ms} " +
                $"Transcription Accuracy: {TranscriptionAccuracy}";
        }
    }
    #endregion Structures

}
