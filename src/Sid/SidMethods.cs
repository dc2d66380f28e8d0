/*
 * Loads the speaker identification library from a given path, binds seven of its exports to
 * delegates and forwards each interface call to its delegate. Every method checks its delegate
 * first, so a library that failed to load leaves all delegates null and turns each call into an
 * exception rather than a null dereference. Dispose frees the library once, which limits the
 * delegates' use to the time between construction and Dispose.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.Dll;
using System;
using static MiteRia.Sid.SidTypes;

namespace MiteRia.Sid
{
    /// <summary>
    /// Binds the native speaker identification library's exports to delegates; each call throws if
    /// its export was not bound.
    /// </summary>
    public class SidMethods : ISidMethods
    {
        private SidDelegates.SpeakerIdentificationGetVendorIdDelegate m_getVendorIdDelegate;
        private SidDelegates.GetSpeakerIdentificationApiVersionDelegate m_getApiVersionDelegate;
        private SidDelegates.SpeakerIdentificationGetBuildVersionDelegate m_getBuildVersionDelegate;
        private SidDelegates.SpeakerIdentificationAudioSupportedDelegate m_audioSupportedDelegate;
        private SidDelegates.SpeakerIdentificationAllocateEngineDelegate m_allocateEngineDelegate;
        private SidDelegates.SpeakerIdentificationReleaseEngineDelegate m_releaseEngineDelegate;
        private SidDelegates.SpeakerIdentificationIdentifyDelegate m_identifyDelegate;

        /// <summary>
        /// Handle from DllLoader.LoadDll; zero means the load failed and no delegate was bound.
        /// </summary>
        private IntPtr m_dllHandle;
        /// <summary>
        /// Guards Dispose so the library handle is freed at most once.
        /// </summary>
        private bool m_disposed;

        public SidMethods(string _dllPath)
        {
            m_dllHandle = DllLoader.LoadDll(_dllPath, 0x00000100u);
            // Binding is skipped entirely on a failed load, so none of the delegate fields are set
            // and every method below throws.
            if (m_dllHandle != IntPtr.Zero)
            {
                // Each delegate type from SidDelegates is paired here with the export whose name
                // it mirrors, so adding an export means adding a delegate type, a field, a line
                // here and a forwarding method.
                m_getVendorIdDelegate = DllLoader.GetDelegate<SidDelegates.SpeakerIdentificationGetVendorIdDelegate>(m_dllHandle, "SpeakerIdentificationGetVendorId");
                m_getApiVersionDelegate = DllLoader.GetDelegate<SidDelegates.GetSpeakerIdentificationApiVersionDelegate>(m_dllHandle, "GetSpeakerIdentificationApiVersion");
                m_getBuildVersionDelegate = DllLoader.GetDelegate<SidDelegates.SpeakerIdentificationGetBuildVersionDelegate>(m_dllHandle, "SpeakerIdentificationGetBuildVersion");
                m_audioSupportedDelegate = DllLoader.GetDelegate<SidDelegates.SpeakerIdentificationAudioSupportedDelegate>(m_dllHandle, "SpeakerIdentificationAudioSupported");
                m_allocateEngineDelegate = DllLoader.GetDelegate<SidDelegates.SpeakerIdentificationAllocateEngineDelegate>(m_dllHandle, "SpeakerIdentificationAllocateEngine");
                m_releaseEngineDelegate = DllLoader.GetDelegate<SidDelegates.SpeakerIdentificationReleaseEngineDelegate>(m_dllHandle, "SpeakerIdentificationReleaseEngine");
                m_identifyDelegate = DllLoader.GetDelegate<SidDelegates.SpeakerIdentificationIdentifyDelegate>(m_dllHandle, "SpeakerIdentificationIdentify");
            }
            m_disposed = false;
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                // Every bound delegate points into unloaded code afterwards.
                DllLoader.FreeDll(m_dllHandle);
                m_disposed = true;
            }
        }

        /// <summary>
        /// Returns the pointer unchanged; reading the string it points to is left to the caller.
        /// </summary>
        public IntPtr SpeakerIdentificationGetVendorId()
        {
            if (m_getVendorIdDelegate == null) throw new Exception("Delegate SpeakerIdentificationGetVendorId not set.");
            return m_getVendorIdDelegate();
        }

        /// <summary>
        /// The version comes back through the two ref arguments, which is how SidMethodsWrapper
        /// reads it after passing in zeros.
        /// </summary>
        public void GetSpeakerIdentificationApiVersion(ref uint _major, ref uint _minor)
        {
            if (m_getApiVersionDelegate == null) throw new Exception("Delegate GetSpeakerIdentificationApiVersion not set.");
            m_getApiVersionDelegate(ref _major, ref _minor);
        }

        public IntPtr SpeakerIdentificationGetBuildVersion()
        {
            if (m_getBuildVersionDelegate == null) throw new Exception("Delegate SpeakerIdentificationGetBuildVersion not set.");
            return m_getBuildVersionDelegate();
        }

        public bool SpeakerIdentificationAudioSupported(SidAudioFormatCapabilities _audioFormatCapabilities)
        {
            if (m_audioSupportedDelegate == null) throw new Exception("Delegate SpeakerIdentificationAudioSupported not set.");
            return m_audioSupportedDelegate(_audioFormatCapabilities);
        }

        /// <summary>
        /// Pure forwarding: the engine handle the library writes into _instance reaches the caller
        /// through the ref parameter, and the status code is returned unchecked.
        /// </summary>
        public SidStatusCode SpeakerIdentificationAllocateEngine(ref SidAudioFormatCapabilities _audioFormatCapabilities, ref SidConfigBufferView _config, AsLoggerSafeHandle _logger, ref IntPtr _instance)
        {
            if (m_allocateEngineDelegate == null) throw new Exception("Delegate SpeakerIdentificationAllocateEngine not set.");
            return m_allocateEngineDelegate(ref _audioFormatCapabilities, ref _config, _logger, ref _instance);
        }

        /// <summary>
        /// Passing by ref lets the library update the handle it releases; SidMethodsWrapper resets
        /// its own copy to zero afterwards.
        /// </summary>
        public SidStatusCode SpeakerIdentificationReleaseEngine(ref IntPtr _instance)
        {
            if (m_releaseEngineDelegate == null) throw new Exception("Delegate SpeakerIdentificationReleaseEngine not set.");
            return m_releaseEngineDelegate(ref _instance);
        }

        /// <summary>
        /// SidMethodsWrapper treats _speakerId as a result only when the returned status is
        /// SID_SUCCESS.
        /// </summary>
        public SidStatusCode SpeakerIdentificationIdentify(IntPtr _instance, ref SidAudioBufferView _audioBuffer, ref SidResult _speakerId)
        {
            if (m_identifyDelegate == null) throw new Exception("Delegate SpeakerIdentificationIdentify not set.");
            return m_identifyDelegate(_instance, ref _audioBuffer, ref _speakerId);
        }
    }
}
