/*
 * Drives one speaker identification engine through an ISidMethods binding: the constructor creates
 * the native logger, AllocateEngine reads the configuration file and creates the engine, Identify
 * runs recognition on audio buffers, and Dispose releases the engine before freeing the library
 * and the logger. AllocateEngine, AudioSupported and Identify catch exceptions, log them and
 * return false; Dispose logs and swallows them. The handle in m_engine is the state these calls
 * share, so AllocateEngine must succeed before Identify can.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.Logger;
using System;
using System.IO;
using System.Runtime.InteropServices;
using static MiteRia.Sid.SidTypes;

namespace MiteRia.Sid
{
    /// <summary>
    /// Owns one native speaker identification engine, the library bindings and the logger passed to
    /// the engine. The engine is configured with the contents of the configuration file.
    /// </summary>
    public class SidMethodsWrapper : ISidMethodsWrapper
    {
        private ISidMethods m_sidMethods;
        private string m_configPath;
        private IntPtr m_engine = IntPtr.Zero;
        /// <summary>
        /// Stays null if logger creation throws; that null is then what AllocateEngine passes to
        /// the engine.
        /// </summary>
        private AsLoggerSafeHandle m_asLoggerHandle = null;
        private bool m_disposed;

        public SidMethodsWrapper(ISidMethods _sidMethods, string _configPath)
        {
            m_sidMethods = _sidMethods;
            m_configPath = _configPath;
            try
            {
                m_asLoggerHandle = AsLoggerWrapper.CreateAsLogger((uint)ServiceLogComponentsMask.AudioService);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to create IAS Logger: {0}.", e), ServiceLogComponentsMask.AudioService);
            }
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                // An exception in the release, library or logger step is logged and skips the
                // steps after it; m_disposed is still set, so a later call does nothing.
                try
                {
                    // The engine is released before the library is freed.
                    if (m_engine != IntPtr.Zero)
                    {
                        m_sidMethods.SpeakerIdentificationReleaseEngine(ref m_engine);
                        m_engine = IntPtr.Zero;
                    }
                    m_sidMethods.Dispose();
                    m_asLoggerHandle?.Dispose();
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to cleanup Sid Module: {0}.", e), ServiceLogComponentsMask.AudioService);
                }
                m_disposed = true;
            }
        }

        public bool AllocateEngine(ref SidAudioFormatCapabilities _capabilities)
        {
            bool ret = false;
            GCHandle config = default(GCHandle);
            try
            {
                // The version and the vendor and build strings are only logged, but a throw here,
                // such as from an unbound export, reaches the catch below and allocation is not
                // attempted.
                uint major = 0, minor = 0;
                m_sidMethods.GetSpeakerIdentificationApiVersion(ref major, ref minor);
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Sid module api version: {0}.{1}, vendor: {2}, build version: {3}.", major, minor,
                    Marshal.PtrToStringAnsi(m_sidMethods.SpeakerIdentificationGetVendorId()), Marshal.PtrToStringAnsi(m_sidMethods.SpeakerIdentificationGetBuildVersion())), ServiceLogComponentsMask.AudioService);

                // The whole file is read into memory; a missing or unreadable file throws into the
                // catch and the method returns false.
                byte[] configData = File.ReadAllBytes(m_configPath);
                // Pinning keeps the array at a fixed address while the library reads it through
                // configView; it is unpinned in the finally once the allocate call has returned.
                config = GCHandle.Alloc(configData, GCHandleType.Pinned);
                var configView = new SidConfigBufferView()
                {
                    Data = config.AddrOfPinnedObject(),
                    Size = (uint)configData.Length,
                };
                // Any status other than SID_SUCCESS gives false; the engine handle arrives in
                // m_engine through the ref argument.
                ret = m_sidMethods.SpeakerIdentificationAllocateEngine(ref _capabilities, ref configView, m_asLoggerHandle, ref m_engine) == SidStatusCode.SID_SUCCESS;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to allocate sid engine: {0}.", e), ServiceLogComponentsMask.AudioService);
            }
            finally
            {
                // default(GCHandle) is not allocated, so nothing is freed when the exception came
                // before pinning.
                if (config.IsAllocated) config.Free();
            }
            return ret;
        }

        /// <summary>
        /// The return value only tells whether the query ran; the answer comes back through
        /// _isAudioSupported, which is left unchanged when the query throws.
        /// </summary>
        public bool AudioSupported(SidAudioFormatCapabilities _audioFormatCapabilities, ref bool _isAudioSupported)
        {
            try
            {
                _isAudioSupported = m_sidMethods.SpeakerIdentificationAudioSupported(_audioFormatCapabilities);
                return true;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to query sid audio support: {0}.", e), ServiceLogComponentsMask.AudioService);
                return false;
            }
        }

        public bool Identify(ref SidAudioBufferView _audioBuffer, ref SidResult _speakerId)
        {
            bool ret = false;
            try
            {
                // Uses whatever handle m_engine holds, IntPtr.Zero before a successful
                // AllocateEngine; a non-success status and an exception both give false.
                ret = m_sidMethods.SpeakerIdentificationIdentify(m_engine, ref _audioBuffer, ref _speakerId) == SidStatusCode.SID_SUCCESS;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to identify speaker: {0}.", e), ServiceLogComponentsMask.AudioService);
            }
            return ret;
        }
    }
}
