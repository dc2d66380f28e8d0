/*
 * Loads the native module library from a given path, binds its seven exports to delegate fields,
 * and forwards calls to them. The constructor does all the binding once. Each public method checks
 * its delegate and invokes it, returning the native result unchanged. If the library load returns
 * a zero handle, no field is bound and every call throws instead of reaching native code.
 */
using MiteRia.Dll;
using System;

namespace MiteRia.Asr
{
    public class AsrMethods : IAsrMethods, IDisposable
    {
        /// <summary>
        /// Null until the constructor binds them; each call method tests its field for null before
        /// use.
        /// </summary>
        private AsrDelegates.AsrInitializeModuleDelegate m_initializeDelegate;
        private AsrDelegates.AsrReleaseModuleDelegate m_releaseDelegate;
        private AsrDelegates.AsrPushDataDelegate m_pushDataDelegate;
        private AsrDelegates.AsrSetCallbackDelegate m_setCallbackDelegate;
        private AsrDelegates.AsrFlushDelegate m_flushDelegate;
        private AsrDelegates.GetAsrModuleBuildVersionDelegate m_getModuleBuildVersionDelegate;
        private AsrDelegates.GetAsrModuleApiVersionDelegate m_getModuleApiVersionDelegate;

        /// <summary>
        /// Handle returned by DllLoader.LoadDll, kept so Dispose can free the library.
        /// </summary>
        private IntPtr m_dllHandle;
        private bool m_disposed;

        public AsrMethods(string _dllPath)
        {
            m_dllHandle = DllLoader.LoadDll(_dllPath, 0x00000100u);
            // A zero handle means the load failed, so binding is skipped and all delegates stay
            // null.
            if (m_dllHandle != IntPtr.Zero)
            {
                // Each export is looked up by name and must match the signature declared in
                // AsrDelegates, since the delegate type controls how arguments are marshalled.
                m_initializeDelegate = (AsrDelegates.AsrInitializeModuleDelegate)DllLoader.GetDelegate(m_dllHandle, typeof(AsrDelegates.AsrInitializeModuleDelegate), "AsrInitializeModule");
                m_releaseDelegate = (AsrDelegates.AsrReleaseModuleDelegate)DllLoader.GetDelegate(m_dllHandle, typeof(AsrDelegates.AsrReleaseModuleDelegate), "AsrReleaseModule");
                m_pushDataDelegate = (AsrDelegates.AsrPushDataDelegate)DllLoader.GetDelegate(m_dllHandle, typeof(AsrDelegates.AsrPushDataDelegate), "AsrPushData");
                m_setCallbackDelegate = (AsrDelegates.AsrSetCallbackDelegate)DllLoader.GetDelegate(m_dllHandle, typeof(AsrDelegates.AsrSetCallbackDelegate), "AsrSetCallback");
                m_flushDelegate = (AsrDelegates.AsrFlushDelegate)DllLoader.GetDelegate(m_dllHandle, typeof(AsrDelegates.AsrFlushDelegate), "AsrFlush");
                m_getModuleBuildVersionDelegate = (AsrDelegates.GetAsrModuleBuildVersionDelegate)DllLoader.GetDelegate(m_dllHandle, typeof(AsrDelegates.GetAsrModuleBuildVersionDelegate), "GetAsrModuleBuildVersion");
                m_getModuleApiVersionDelegate = (AsrDelegates.GetAsrModuleApiVersionDelegate)DllLoader.GetDelegate(m_dllHandle, typeof(AsrDelegates.GetAsrModuleApiVersionDelegate), "GetAsrModuleApiVersion");
            }
            m_disposed = false;
        }

        /// <summary>
        /// Frees the library only when called from Dispose; the m_disposed flag turns a second
        /// Dispose into a no-op.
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
        /// The module handle is passed by ref so the value the native side writes reaches the
        /// caller's variable.
        /// </summary>
        public int AsrInitializeModule(ref IntPtr _asrModule, MeetingTranscription.MeetingTranscriptionAudioFormat _format, ControlModuleWrapper.AsLoggerSafeHandle _logger)
        {
            if (m_initializeDelegate == null)
            {
                throw new Exception("Delegate AsrInitializeModule not set.");
            }

            return m_initializeDelegate(ref _asrModule, _format, _logger);
        }

        public int AsrReleaseModule(ref IntPtr _asrModule)
        {
            if (m_releaseDelegate == null)
            {
                throw new Exception("Delegate AsrReleaseModule not set.");
            }

            return m_releaseDelegate(ref _asrModule);
        }

        /// <summary>
        /// The sample count, speaker id and first frame id pass through unchanged, and the native
        /// return code is returned as is.
        /// </summary>
        public int AsrPushData(IntPtr _asrModule, IntPtr _buffer, uint _nSamples, uint _speakerId, ulong _firstFrameId)
        {
            if (m_pushDataDelegate == null)
            {
                throw new Exception("Delegate AsrPushData not set.");
            }

            return m_pushDataDelegate(_asrModule, _buffer, _nSamples, _speakerId, _firstFrameId);
        }

        public int AsrSetCallback(IntPtr _asrModule, AsrTypes.AsrApiResultCallback _callback)
        {
            if (m_setCallbackDelegate == null)
            {
                throw new Exception("Delegate AsrSetCallback not set.");
            }

            return m_setCallbackDelegate(_asrModule, _callback);
        }

        public int AsrFlush(IntPtr _asrModule)
        {
            if (m_flushDelegate == null)
            {
                throw new Exception("Delegate AsrFlush not set.");
            }

            return m_flushDelegate(_asrModule);
        }

        /// <summary>
        /// Returns the raw pointer from the native side; AsrMethodsWrapper reads it as an ANSI
        /// string.
        /// </summary>
        public IntPtr GetAsrModuleBuildVersion()
        {
            if (m_getModuleBuildVersionDelegate == null)
            {
                throw new Exception("Delegate GetAsrModuleBuildVersion not set.");
            }

            return m_getModuleBuildVersionDelegate();
        }

        /// <summary>
        /// Writes the version numbers into the caller's variables instead of returning a value.
        /// </summary>
        public void GetAsrModuleApiVersion(ref UInt32 _major, ref UInt32 _minor)
        {
            if (m_getModuleApiVersionDelegate == null)
            {
                throw new Exception("Delegate GetAsrModuleApiVersion not set.");
            }

            m_getModuleApiVersionDelegate(ref _major, ref _minor);
        }
    }
}
