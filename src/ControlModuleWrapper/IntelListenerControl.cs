/*
 * Drives the native wake-on-voice listener through WovListenerMethods. Each method forwards to its
 * native call with the one listener handle created in the constructor, and most also pass a uint
 * process id. Calls without out parameters go through ControlModuleException.CatchDllException.
 * Calls with out parameters catch and call the default handler themselves, because C# does not let
 * a lambda capture an out parameter. LWaitHandle exposes the native event for a process id as a
 * managed WaitHandle.
 */
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;
using Microsoft.Win32.SafeHandles;
using System;
using System.Threading;

namespace MiteRia.ControlModuleWrapper
{
    public class IntelListenerControl : IIntelListenerControl
    {
        /// <summary>
        /// Native listener instance that every call on this object passes along.
        /// </summary>
        private IntelListenerSafeHandle m_listnerHandle;

        public IntelListenerControl()
        {
            // With the default handler a failed creation throws, so a constructed control holds
            // the handle CreateLpalListenerInstance returned.
            m_listnerHandle = ControlModuleException.CatchDllException(() => WovListenerMethods.CreateInstance());
        }

        public void LCloseAllSessions()
        {
            ControlModuleException.CatchDllException(() => WovListenerMethods.LCloseAllSessions(m_listnerHandle));
        }

        /// <summary>
        /// Both memory names cross as UTF-16 strings, and the same _pid is what the later
        /// per-stream calls on this class pass.
        /// </summary>
        public void LCreateStream(uint _pid, string _ppMemoryName, string _rawMemoryName, uint _channelsCount, eIntcSpeechMode _speechMode, bool _enablePreprocessing)
        {
            ControlModuleException.CatchDllException(() => WovListenerMethods.LCreateStream(m_listnerHandle, _pid, _ppMemoryName, _rawMemoryName, _channelsCount, _speechMode, _enablePreprocessing));
        }

        public void LDestroyStream(uint _pid)
        {
            ControlModuleException.CatchDllException(() => WovListenerMethods.LDestroyStream(m_listnerHandle, _pid));
        }

        public void LStart(uint _pid)
        {
            ControlModuleException.CatchDllException(() => WovListenerMethods.LStart(m_listnerHandle, _pid));
        }

        public void LStop(uint _pid)
        {
            ControlModuleException.CatchDllException(() => WovListenerMethods.LStop(m_listnerHandle, _pid));
        }

        public void LCfg(bool _stopStreamingOnWup, uint _keyPhraseDetectionSensitivity, string _sDataBlobFilePath, string _sDataReservedFilePath)
        {
            ControlModuleException.CatchDllException(() => WovListenerMethods.LCfg(m_listnerHandle, _stopStreamingOnWup, _keyPhraseDetectionSensitivity, _sDataBlobFilePath, _sDataReservedFilePath));
        }

        public void LRead(uint _pid, out double _performanceDiff)
        {
            try
            {
                WovListenerMethods.LRead(m_listnerHandle, _pid, out _performanceDiff);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                // The default handler always throws, so this rethrow never runs; without it the
                // catch block would fall through with _performanceDiff unassigned, which C#
                // rejects for an out parameter.
                throw;
            }
        }

        public void LQueryNotif(uint _pid, out eIntcEventNotificationType _notificationType)
        {
            try
            {
                WovListenerMethods.LQueryNotif(m_listnerHandle, _pid, out _notificationType);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
        }

        public void LGetBufferMetadata(uint _pid, out BufferMetadata _bufferMetadata)
        {
            try
            {
                WovListenerMethods.LGetBufferMetadata(m_listnerHandle, _pid, out _bufferMetadata);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
        }

        public void LGetDetectionData(uint _pid, out DetectionData _detectionData)
        {
            try
            {
                WovListenerMethods.LGetDetectionData(m_listnerHandle, _pid, out _detectionData);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
        }

        public void LOpenStream(uint _pid)
        {
            ControlModuleException.CatchDllException(() => WovListenerMethods.LOpenStream(m_listnerHandle, _pid));
        }

        public WaitHandle LWaitHandle(uint _pid)
        {
            // With ownsHandle false, disposing this SafeWaitHandle never closes the native event
            // handle.
            var safeHandle = new SafeWaitHandle(ControlModuleException.CatchDllException(() => WovListenerMethods.LWaitHandle(m_listnerHandle, _pid)), ownsHandle: false);
            // Creates a placeholder event and then swaps in the native handle, so waits go to the
            // native event; the initial state and AutoReset mode given here describe only the
            // placeholder, not the native event.
            return new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = safeHandle };
        }

        public void LQuerySpeechMode(uint _pid, out eIntcSpeechMode _speechMode)
        {
            try
            {
                WovListenerMethods.LQuerySpeechMode(m_listnerHandle, _pid, out _speechMode);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
        }

        public void LReset(uint _pid)
        {
            ControlModuleException.CatchDllException(() => WovListenerMethods.LReset(m_listnerHandle, _pid));
        }
    }
}
