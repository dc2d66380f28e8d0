/*
 * Wraps a native capture audio client behind bool-returning methods and keeps the single safe
 * handle that Instantiate creates in m_handle. Instantiate must succeed before anything else can
 * work. Each other public method first runs VerifyIfInstantiated, then passes m_handle to the
 * matching native export through ControlModuleException.CatchDllException. Any exception,
 * including the not-instantiated one, becomes a logged error and a false result. Out parameters
 * are zeroed first and overwritten only when the native call reports success; after Dispose, every
 * call except Instantiate fails verification.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace MiteRia.ControlModuleWrapper.CaptureAudioClient
{
    public class CaptureAudioClientWrapper : ICaptureAudioClientWrapper, IDisposable
    {
        #region Fields

        /// <summary>
        /// Guards Dispose(bool) so that a second Dispose call does nothing.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Null until Instantiate succeeds and again after Dispose; VerifyIfInstantiated treats
        /// null and an invalid handle the same way.
        /// </summary>
        private CaptureAudioClientSafeHandle m_handle = null;

        #endregion

        #region Methods

        #region IDisposable

        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                // The handle is a managed object, so it is released only on the explicit Dispose
                // path.
                if (_disposing)
                {
                    m_handle?.Dispose();
                    m_handle = null;
                }

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Public

        /// <summary>
        /// This method instantiates capture audio client class
        /// </summary>
        public bool Instantiate(string _endpointDeviceId, bool _isSpeechModeSupported, bool _isIntegratedArray)
        {
            try
            {
                // Calling this again disposes the earlier handle before creating a new one.
                m_handle?.Dispose();
                // Cleared before the create call so that, if creation throws, m_handle stays null
                // and the method returns false instead of reporting the already disposed handle.
                m_handle = null;
                m_handle = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.CreateInstance(_endpointDeviceId, _isSpeechModeSupported, _isIntegratedArray);
                });
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to instantiate capture audio client: {e}", ServiceLogComponentsMask.AudioService);
            }

            // A handle can come back invalid without any exception, so success needs it to be both
            // non-null and valid.
            return m_handle != null && !m_handle.IsInvalid;
        }

        /// <summary>
        /// This method verifies if capture format is supported
        /// </summary>
        public bool IsFormatSupported(AudioClientTypes.AUDCLNT_SHAREMODE _shareMode, CalrinoAudioTypes.WaveFormatEx _format, ref CalrinoAudioTypes.WaveFormatEx _closestMatch)
        {
            var result = false;

            try
            {
                VerifyIfInstantiated();

                // The closest-match pointer, when returned, is copied back into _closestMatch.
                var closestMatch = IntPtr.Zero;
                // Lambdas cannot capture ref parameters, so a local receives the native pointer
                // and is read after the call.
                result = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.IsFormatSupported(m_handle, _shareMode, _format, ref closestMatch);
                });

                // The copy happens whenever the pointer is non-zero, whatever result says; with a
                // zero pointer, _closestMatch keeps the caller's value.
                if (closestMatch != IntPtr.Zero)
                {
                    _closestMatch = Marshal.PtrToStructure<CalrinoAudioTypes.WaveFormatEx>(closestMatch);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to verify format support: {e}", ServiceLogComponentsMask.AudioService);
            }

            return result;
        }

        /// <summary>
        /// DangerousGetHandle takes no reference on the event's handle and the wrapper stores none,
        /// so keeping _bufferEvent open is left to the caller.
        /// </summary>
        public bool Initialize(CalrinoAudioTypes.WaveFormatEx _streamFormat, EventWaitHandle _bufferEvent)
        {
            var result = false;

            try
            {
                VerifyIfInstantiated();

                result = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.Initialize(m_handle, _streamFormat, _bufferEvent.GetSafeWaitHandle().DangerousGetHandle());
                });
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to initialize capture stream: {e}", ServiceLogComponentsMask.AudioService);
            }

            return result;
        }

        public bool StartStream()
        {
            var result = false;

            try
            {
                VerifyIfInstantiated();

                result = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.StartStream(m_handle);
                });
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to start capture stream: {e}", ServiceLogComponentsMask.AudioService);
            }

            return result;
        }

        /// <summary>
        /// As with StartStream and ResetStream, false covers both a native failure and a missing
        /// handle, and only the log tells them apart.
        /// </summary>
        public bool StopStream()
        {
            var result = false;

            try
            {
                VerifyIfInstantiated();

                result = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.StopStream(m_handle);
                });
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to stop capture stream: {e}", ServiceLogComponentsMask.AudioService);
            }

            return result;
        }

        public bool ResetStream()
        {
            var result = false;

            try
            {
                VerifyIfInstantiated();

                result = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.ResetStream(m_handle);
                });
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to reset capture stream: {e}", ServiceLogComponentsMask.AudioService);
            }

            return result;
        }

        public bool GetNextPacketSize(out uint _numFramesInNextPacket)
        {
            _numFramesInNextPacket = 0;
            var result = false;

            try
            {
                VerifyIfInstantiated();

                // temp exists because the lambda cannot capture the out parameter; it is copied
                // out only on success, so a failed call yields 0 frames.
                var temp = 0u;
                result = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.GetNextPacketSize(m_handle, out temp);
                });

                _numFramesInNextPacket = result ? temp : 0;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to get next capture packet size: {e}", ServiceLogComponentsMask.AudioService);
            }

            return result;
        }

        public bool GetBuffer(out IntPtr _buffer, out UInt32 _numFramesToRead, out UInt32 _flags, out UInt64 _devicePosition, out UInt64 _qpcPosition)
        {
            _buffer = IntPtr.Zero;
            _numFramesToRead = 0;
            _flags = 0;
            _devicePosition = 0;
            _qpcPosition = 0;

            var result = false;

            try
            {
                VerifyIfInstantiated();

                // For the same reason as in GetNextPacketSize, these locals collect the native
                // outputs, which reach the caller only when the call succeeds; otherwise every
                // output stays zero.
                var buffer = IntPtr.Zero;
                var numFramesToRead = 0u;
                var flags = 0u;
                var devicePosition = 0ul;
                var qpcPosition = 0ul;

                result = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.GetBuffer(m_handle, ref buffer, out numFramesToRead,
                    out flags, out devicePosition, out qpcPosition);
                });

                if(result)
                {
                    _buffer = buffer;
                    _numFramesToRead = numFramesToRead;
                    _flags = flags;
                    _devicePosition = devicePosition;
                    _qpcPosition = qpcPosition;
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to get capture buffer: {e}", ServiceLogComponentsMask.AudioService);
            }

            return result;
        }

        /// <summary>
        /// The frame count goes to the native release call unchanged; it is not checked here
        /// against the count GetBuffer returned.
        /// </summary>
        public bool ReleaseBuffer(uint _numFramesRead)
        {
            var result = false;

            try
            {
                VerifyIfInstantiated();

                result = ControlModuleException.CatchDllException(() =>
                {
                    return CaptureAudioClientMethods.ReleaseBuffer(m_handle, _numFramesRead);
                });
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to release capture buffer: {e}", ServiceLogComponentsMask.AudioService);
            }

            return result;
        }

        #region Private

        /// <summary>
        /// Throws rather than returning a value so that each public method's catch block logs the
        /// problem and returns false.
        /// </summary>
        private void VerifyIfInstantiated()
        {
            if (m_handle == null || m_handle.IsInvalid)
            {
                throw (new InvalidOperationException("Audio client is not instantiated."));
            }
        }

        #endregion

        #endregion

        #endregion

    }
}
