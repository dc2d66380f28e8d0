/*
 * Wraps the diarization library bindings around one pipeline handle. The constructor creates a
 * logger handle; if that fails, the error is logged and null is passed to the pipeline.
 * DiarizationPipelineInit logs the module versions and creates the pipeline into m_pipelineHandle.
 * Process and GetOutputFormat then use that handle, so initialization must come first. Every call
 * catches exceptions and reports them as false. Dispose frees the pipeline, then the bindings,
 * then the logger, once.
 */
namespace MiteRia.Diarization
{
    using MiteRia.ControlModuleWrapper;
    using MiteRia.Logger;
    using MiteRia.MeetingTranscription;
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Owns one native diarization pipeline handle, the library bindings and the logger passed to
    /// the pipeline.
    /// </summary>
    public class DiarizationMethodsWrapper : IDiarizationMethodsWrapper
    {
        private IDiarizationMethods m_diarizationMethods;
        /// <summary>
        /// IntPtr.Zero means no pipeline exists.
        /// </summary>
        private IntPtr m_pipelineHandle = IntPtr.Zero;
        private AsLoggerSafeHandle m_asLoggerHandle = null;
        /// <summary>
        /// Set even when cleanup throws, so a second Dispose does nothing.
        /// </summary>
        private bool m_disposed;

        public DiarizationMethodsWrapper(IDiarizationMethods _diarizationMethods)
        {
            m_diarizationMethods = _diarizationMethods;
            try
            {
                m_asLoggerHandle = AsLoggerWrapper.CreateAsLogger((uint)ServiceLogComponentsMask.Diarization);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to create IAS Logger: {0}.", e), ServiceLogComponentsMask.Diarization);
            }
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                try
                {
                    // The pipeline is released before the library is freed.
                    if (m_pipelineHandle != IntPtr.Zero)
                    {
                        // Released by ref and then zeroed again, so Dispose never sees a stale
                        // handle.
                        m_diarizationMethods.DiarizationPipelineRelease(ref m_pipelineHandle);
                        m_pipelineHandle = IntPtr.Zero;
                    }
                    m_diarizationMethods.Dispose();
                    // Null when logger creation failed in the constructor.
                    m_asLoggerHandle?.Dispose();
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to cleanup Diarization Module: {0}.", e), ServiceLogComponentsMask.Diarization);
                }
                // A throw from an earlier step skips the later releases but still marks the object
                // disposed.
                m_disposed = true;
            }
        }

        public bool DiarizationPipelineInit(DiarizationTypes.DiarizationParameters _params, IDiarizationModuleEventHandler _eventHandler)
        {
            bool ret = false;
            try
            {
                uint major = 0, minor = 0;
                // Both stay 0 if the module does not write them.
                m_diarizationMethods.GetDiarizationModuleApiVersion(ref major, ref minor);
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Diarization module api version: {0}.{1}, build version: {2}.", major, minor,
                    Marshal.PtrToStringAnsi(m_diarizationMethods.GetDiarizationModuleBuildVersion())), ServiceLogComponentsMask.Diarization);

                // Only DIARIZATION_SUCCESS counts as success. The handle is written by ref, and
                // the logger handle may be null here.
                ret = m_diarizationMethods.DiarizationPipelineInit(ref m_pipelineHandle, _params, _eventHandler.GetSafeHandle(), m_asLoggerHandle) == DiarizationTypes.DiarizationReturnValue.DIARIZATION_SUCCESS;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to initialize diarization pipeline: {0}.", e), ServiceLogComponentsMask.Diarization);
            }
            return ret;
        }

        public bool Process(IntPtr _input, int _inputSamplesCount)
        {
            bool ret = false;
            try
            {
                // Any other return code and any exception both give false, and the caller cannot
                // tell them apart.
                ret = m_diarizationMethods.Process(m_pipelineHandle, _input, _inputSamplesCount) == DiarizationTypes.DiarizationReturnValue.DIARIZATION_SUCCESS;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to process audio: {0}.", e), ServiceLogComponentsMask.Diarization);
            }
            return ret;
        }

        public bool GetOutputFormat(ref MeetingTranscriptionAudioFormat _format)
        {
            try
            {
                // On an exception, _format keeps its previous value.
                _format = m_diarizationMethods.GetOutputFormat(m_pipelineHandle);
                return true;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to get diarization output format: {0}.", e), ServiceLogComponentsMask.Diarization);
                return false;
            }
        }
    }
}
