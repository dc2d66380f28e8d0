/*
 * Loads the native diarization module at construction, binds each of its six exports to a typed
 * delegate, and exposes them as instance methods behind IDiarizationMethods. Every call checks
 * that its delegate was bound, throws if it was not, then forwards its arguments unchanged and
 * returns the native result. The caller holds the pipeline handle itself: DiarizationPipelineInit
 * fills it, Process and GetOutputFormat take it, and DiarizationPipelineRelease takes it back by
 * ref.
 */
namespace MiteRia.Diarization
{
    using System;
    using MiteRia.MeetingTranscription.RPC;
    using MiteRia.ControlModuleWrapper;
    using MiteRia.Dll;

    public class DiarizationMethods : IDiarizationMethods
    {
        //delegates
        private DiarizationDelegates.DiarizationPipelineInitDelegate m_initDelegate;
        private DiarizationDelegates.ProcessDelegate m_processDelegate;
        private DiarizationDelegates.DiarizationPipelineReleaseDelegate m_releaseDelegate;
        private DiarizationDelegates.GetDiarizationModuleApiVersionDelegate m_getApiVersionDelegate;
        private DiarizationDelegates.GetDiarizationModuleBuildVersionDelegate m_getBuildVersionDelegate;
        private DiarizationDelegates.GetOutputFormatDelegate m_getOutputFormatDelegate;

        /// <summary>
        /// Module handle from DllLoader; IntPtr.Zero when loading failed, in which case no delegate
        /// is bound.
        /// </summary>
        private IntPtr m_dllHandle;
        private bool m_disposed;

        public DiarizationMethods(string _dllPath)
        {
            m_dllHandle = DllLoader.LoadDll(_dllPath, 256);
            // On a failed load every delegate stays null, so each wrapper method below throws its
            // "not set" exception instead of calling into native code.
            if (m_dllHandle != IntPtr.Zero)
            {
                // Each export is looked up by its exact name and cast to the matching delegate
                // type from DiarizationDelegates.
                m_initDelegate = (DiarizationDelegates.DiarizationPipelineInitDelegate) DllLoader.GetDelegate(m_dllHandle, typeof(DiarizationDelegates.DiarizationPipelineInitDelegate), "DiarizationPipelineInit");
                m_processDelegate = (DiarizationDelegates.ProcessDelegate) DllLoader.GetDelegate(m_dllHandle, typeof(DiarizationDelegates.ProcessDelegate), "Process");
                m_releaseDelegate = (DiarizationDelegates.DiarizationPipelineReleaseDelegate) DllLoader.GetDelegate(m_dllHandle, typeof(DiarizationDelegates.DiarizationPipelineReleaseDelegate), "DiarizationPipelineRelease");
                m_getApiVersionDelegate = (DiarizationDelegates.GetDiarizationModuleApiVersionDelegate) DllLoader.GetDelegate(m_dllHandle, typeof(DiarizationDelegates.GetDiarizationModuleApiVersionDelegate), "GetDiarizationModuleApiVersion");
                m_getBuildVersionDelegate = (DiarizationDelegates.GetDiarizationModuleBuildVersionDelegate) DllLoader.GetDelegate(m_dllHandle, typeof(DiarizationDelegates.GetDiarizationModuleBuildVersionDelegate), "GetDiarizationModuleBuildVersion");
                m_getOutputFormatDelegate = (DiarizationDelegates.GetOutputFormatDelegate)DllLoader.GetDelegate(m_dllHandle, typeof(DiarizationDelegates.GetOutputFormatDelegate), "GetOutputFormat");
            }

            m_disposed = false;
        }

        /// <summary>
        /// The module is freed only on the explicit Dispose path, and m_disposed turns any later
        /// call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    DllLoader.FreeDll(m_dllHandle);
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The new pipeline handle comes back through the ref parameter, and the caller passes it
        /// to the other per-pipeline calls.
        /// </summary>
        public DiarizationTypes.DiarizationReturnValue DiarizationPipelineInit(ref IntPtr _handle, DiarizationTypes.DiarizationParameters _params, DiarizationEventHandlerSafeHandle _eventHandler, AsLoggerSafeHandle _logger)
        {
            if (m_initDelegate == null) throw new Exception("Delegate DiarizationPipelineInit not set.");
            return m_initDelegate(ref _handle, _params, _eventHandler, _logger);
        }

        /// <summary>
        /// _input is forwarded as a raw pointer together with the sample count; this wrapper
        /// neither reads nor copies the buffer.
        /// </summary>
        public DiarizationTypes.DiarizationReturnValue Process(IntPtr _handle, IntPtr _input, Int32 _inputSamplesCount)
        {
            if (m_processDelegate == null) throw new Exception("Delegate Process not set.");
            return m_processDelegate(_handle, _input, _inputSamplesCount);
        }

        /// <summary>
        /// The handle goes by ref so the native side can update the caller's variable.
        /// </summary>
        public void DiarizationPipelineRelease(ref IntPtr _handle)
        {
            if (m_releaseDelegate == null) throw new Exception("Delegate DiarizationPipelineRelease not set.");
            m_releaseDelegate(ref _handle);
        }

        public void GetDiarizationModuleApiVersion(ref UInt32 _major, ref UInt32 _minor)
        {
            if (m_getApiVersionDelegate == null) throw new Exception("Delegate GetDiarizationModuleApiVersion not set.");
            m_getApiVersionDelegate(ref _major, ref _minor);
        }

        /// <summary>
        /// Returns the native pointer as is; reading whatever it points to is left to the caller.
        /// </summary>
        public IntPtr GetDiarizationModuleBuildVersion()
        {
            if (m_getBuildVersionDelegate == null) throw new Exception("Delegate GetDiarizationModuleBuildVersion not set.");
            return m_getBuildVersionDelegate();
        }

        public MiteRia.MeetingTranscription.MeetingTranscriptionAudioFormat GetOutputFormat(IntPtr _handle)
        {
            if (m_getOutputFormatDelegate == null) throw new Exception("Delegate GetOutputFormat not set.");
            return m_getOutputFormatDelegate(_handle);
        }
    }
}
