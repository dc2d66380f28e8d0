/*
 * Owns one native module handle and exposes its operations as boolean calls that return true only
 * when the native code returns zero. It takes an IAsrMethods binding and creates a logger handle
 * at construction. AsrInitializeModule passes that logger into the module and fills the handle
 * that every later call uses. Each call catches exceptions, logs them and returns false instead of
 * throwing. Dispose releases the module before disposing the binding, then disposes the logger.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.Logger;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Asr
{
    public class AsrMethodsWrapper : IAsrMethodsWrapper, IDisposable
    {
        /// <summary>
        /// Zero until AsrInitializeModule runs, then filled by the native init through the ref
        /// parameter; reset to zero after release.
        /// </summary>
        private IntPtr m_asrHandle;
        private IAsrMethods m_asrMethods;
        private AsLoggerSafeHandle m_asLoggerHandle = null;

        private bool m_disposed;

        public AsrMethodsWrapper(IAsrMethods _asrMethods)
        {
            m_disposed = false;
            m_asrMethods = _asrMethods;
            m_asrHandle = IntPtr.Zero;
            
            // A failed logger creation is only logged and leaves m_asLoggerHandle null, and that
            // null is what AsrInitializeModule later passes to the module.
            try
            {
                m_asLoggerHandle = AsLoggerWrapper.CreateAsLogger(0x00080000u);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to create IAS Logger: {0}.", e), ServiceLogComponentsMask.Asr);
            }
        }

        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    // An exception at any step is logged and skips the remaining steps, and
                    // m_disposed is still set, so cleanup is not retried.
                    try
                    {
                        // The module must be released before m_asrMethods is disposed, because
                        // disposing it frees the library that contains the release function.
                        if (m_asrHandle != IntPtr.Zero)
                        {
                            m_asrMethods.AsrReleaseModule(ref m_asrHandle);
                            m_asrHandle = IntPtr.Zero;
                        }
                        m_asrMethods.Dispose();
                        m_asrMethods = null;

                        if (m_asLoggerHandle != null)
                        {
                            m_asLoggerHandle.Dispose();
                            m_asLoggerHandle = null;
                        }
                    }
                    catch (Exception e)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to cleanup Asr Module: {0}.", e), ServiceLogComponentsMask.AudioService);
                    }
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public bool AsrInitializeModule(MeetingTranscription.MeetingTranscriptionAudioFormat _format)
        {
            bool ret = false;
            try
            {
                // The version calls run first and serve only for logging, but an exception from
                // either still skips initialization and makes the method return false.
                UInt32 major = 0, minor = 0;
                m_asrMethods.GetAsrModuleApiVersion(ref major, ref minor);
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Asr module api version: {0}.{1}.", major, minor), ServiceLogComponentsMask.AudioService);

                string buildVersion = Marshal.PtrToStringAnsi(m_asrMethods.GetAsrModuleBuildVersion());
                AudioServiceLogger.Instance.LogInfoMessage("Asr module build version: " + buildVersion + ".", ServiceLogComponentsMask.AudioService);

                // A return code of zero counts as success; the handle written here is the one that
                // later push, callback and flush calls use.
                ret = (m_asrMethods.AsrInitializeModule(ref m_asrHandle, _format, m_asLoggerHandle) == 0);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to initialize asr module: {0}.", e), ServiceLogComponentsMask.AudioService);
            }
            return ret;
        }
        public bool AsrPushData(IntPtr _buffer, UInt32 _nSamples, UInt32 _speakerId, UInt64 _firstFrameId)
        {
            bool ret = false;
            try
            {
                // Uses m_asrHandle as filled by AsrInitializeModule, so pushing before
                // initialization passes a zero handle to the native side.
                ret = (m_asrMethods.AsrPushData(m_asrHandle, _buffer, _nSamples, _speakerId, _firstFrameId) == 0);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to push data: {0}.", e), ServiceLogComponentsMask.AudioService);
            }
            return ret;
        }
        public bool AsrSetCallback(AsrTypes.AsrApiResultCallback _callback)
        {
            bool ret = false;
            try
            {
                ret = ( m_asrMethods.AsrSetCallback(m_asrHandle, _callback) == 0);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to set callback: {0}.", e), ServiceLogComponentsMask.AudioService);
            }
            return ret;
        }
        /// <summary>
        /// Returns true only on a zero native result; like the other calls, it logs any exception
        /// and reports it as false.
        /// </summary>
        public bool AsrFlush()
        {
            bool ret = false;
            try
            {
                ret = (m_asrMethods.AsrFlush(m_asrHandle) == 0);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to flush: {0}.", e), ServiceLogComponentsMask.AudioService);
            }
            return ret;
        }
    }
}
