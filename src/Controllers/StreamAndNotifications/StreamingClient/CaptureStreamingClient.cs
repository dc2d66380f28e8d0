/*
 * Reads captured audio on a dedicated thread driven by an auto-reset event. Initialize
 * instantiates the client for an endpoint. CreateStream then initializes the client with a format
 * and the event, starts the stream and launches the reader thread, which wakes on each signal,
 * verifies every packet and passes its bytes to a callback. DestroyStream stops the client, clears
 * the run flag, signals the event so the thread can leave its wait, and joins it. Initialize and
 * CreateStream refuse to act while the reader thread is alive, and any error on that thread
 * invokes the error callback and ends the thread.
 */
using MiteRia.ControlModuleWrapper.CaptureAudioClient;
using MiteRia.Controllers.StreamAndNotifications.StreamVerifier;
using MiteRia.DataTypes;
using MiteRia.Logger;
using CalrinoAudioTypes;
using System;
using System.Threading;

namespace MiteRia.Controllers.StreamAndNotifications.StreamingClient
{
    public class CaptureStreamingClient : ICaptureStreamingClient, IDisposable
    {
        private readonly IStreamVerifier m_streamVerifier;
        private readonly ICaptureAudioClientWrapper m_audioClient;
        /// <summary>
        /// This is shared with the audio client through Initialize. Each Set wakes the reader
        /// thread for one pass, and DestroyStream also sets it to release the thread from its wait.
        /// </summary>
        private readonly EventWaitHandle m_eventWaitHandle;
        private Action<IntPtr, uint> m_bufferCallback = null;
        private Action m_streamErrorCallback = null;
        private WaveFormatEx m_streamFormat = new WaveFormatEx();
        private Thread m_bufferThread = null;
        private bool m_run = false;
        /// <summary>
        /// This turns false once the reader thread ends, even after an error. From then on
        /// Initialize and CreateStream are allowed again, and DestroyStream returns true without
        /// stopping the client.
        /// </summary>
        private bool IsStreamRunning => m_bufferThread != null && m_bufferThread.IsAlive;
        private bool m_disposed = false;

        public CaptureStreamingClient(ICaptureAudioClientWrapper _audioClient, IStreamVerifier _streamVerifier)
        {
            m_audioClient = _audioClient;
            m_streamVerifier = _streamVerifier;
            m_eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        public bool Initialize(string _endpointDeviceId, bool _isSpeechModeSupported, bool _isIntegratedArray)
        {
            var result = false;

            if (false == IsStreamRunning)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Initializing capture streaming client, device ID: {_endpointDeviceId}," +
                    $" speech mode supported: {_isSpeechModeSupported}," +
                    $" is integrated array: {_isIntegratedArray}.");

                result = m_audioClient.Instantiate(_endpointDeviceId, _isSpeechModeSupported, _isIntegratedArray);
            }
            else
            {
                AudioServiceLogger.Instance.LogErrorMessage("Initialization not possible while stream is running.");
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Initialized: {result}.");

            return result;
        }

        public bool CreateStream(WaveFormatEx _streamFormat, Action<IntPtr, uint> _bufferCallback, Action _streamErrorCallback)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Creating capture stream, format: {_streamFormat}.");

            var result = false;

            if (IsStreamRunning)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Stream already created.");
            }
            else if (result = m_audioClient.Initialize(_streamFormat, m_eventWaitHandle))
            {
                m_streamFormat = _streamFormat;
                m_bufferCallback = _bufferCallback;
                m_streamErrorCallback = _streamErrorCallback;

                // If the stream or its thread fails to start, the format and callbacks go back to
                // their defaults so no stale callback remains.
                if (!(result = StartStream()))
                {
                    m_streamFormat = new WaveFormatEx();
                    m_bufferCallback = null;
                    m_streamErrorCallback = null;
                    AudioServiceLogger.Instance.LogErrorMessage("Failed to start capture stream.");
                }
            }
            else
            {
                AudioServiceLogger.Instance.LogErrorMessage("Failed to create capture stream.");
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Created: {result}.");

            return result;
        }

        public bool DestroyStream()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Destroying capture stream.");

            var result = true;

            if (IsStreamRunning)
            {
                if (!m_audioClient.StopStream())
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Failed to stop capture audio client stream.");
                    result = false;
                }

                // The flag is cleared before the event is set, so the woken thread sees it false
                // and leaves its loop instead of reading a packet.
                m_run = false;
                m_eventWaitHandle.Set();
                var timespan = TimeSpan.FromMilliseconds(2500);
                // This waits up to 2.5 seconds for the thread. The result is false if the thread
                // hasn't finished by then or if stopping the client failed.
                result = m_bufferThread.Join(timespan) && result;
                m_bufferCallback = null;
                m_streamErrorCallback = null;

                AudioServiceLogger.Instance.LogInfoMessage($"Destroyed correctly: {result}.");
            }

            return result;
        }

        public bool IsFormatSupported(AudioClientTypes.AUDCLNT_SHAREMODE _shareMode, WaveFormatEx _format, ref WaveFormatEx _closestMatch)
        {
            AudioServiceLogger.Instance.LogErrorMessage($"Verifying if format is supported: {_format}.");

            var result = m_audioClient.IsFormatSupported(_shareMode, _format, ref _closestMatch);

            AudioServiceLogger.Instance.LogErrorMessage($"Requested format supported: {result}" + (result ? $", closest match: {_closestMatch}." : "."));

            return result;
        }

        private bool StartStream()
        {
            if (m_audioClient.StartStream())
            {
                m_run = true;
                m_bufferThread = new Thread(new ThreadStart(BufferReadingThread))
                {
                    Name = "CaptureClientReaderThread"
                };
                m_bufferThread.Start();
            }

            return IsStreamRunning;
        }

        private void BufferReadingThread()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Capture stream reader thread is now running.");

            while (m_run)
            {
                // WaitOne has no timeout, so the thread sleeps until the event is set. m_run is
                // checked again because the wake-up may come from DestroyStream.
                if (m_eventWaitHandle.WaitOne() && m_run)
                {
                    if (!m_audioClient.GetNextPacketSize(out uint numFramesInNextPacket))
                    {
                        AudioServiceLogger.Instance.LogErrorMessage("Failed to read packet size.");
                        m_streamErrorCallback.Invoke();
                        break;
                    }

                    // An empty next packet means nothing is read on this pass, and the loop waits
                    // for the next signal.
                    if (numFramesInNextPacket > 0)
                    {
                        if (m_audioClient.GetBuffer(out IntPtr buffer, out uint numFramesToRead, out uint flags, out ulong devicePosition, out ulong qpcPosition)
                            && m_streamVerifier.Verify(buffer, numFramesToRead, flags, devicePosition, qpcPosition))
                        {
                            // The callback gets a byte count, frames times nBlockAlign: 480 frames
                            // of 16-bit stereo with nBlockAlign 4 gives 1920 bytes.
                            m_bufferCallback?.Invoke(buffer, numFramesToRead * m_streamFormat.nBlockAlign);
                            // The buffer is released right after the callback returns, so the
                            // callback has the data only for the length of its call.
                            m_audioClient.ReleaseBuffer(numFramesToRead);
                        }
                        else
                        {
                            // A failed GetBuffer or a packet the verifier rejects ends the thread
                            // after the error callback.
                            m_streamErrorCallback?.Invoke();
                            break;
                        }
                    }
                }
            }

            AudioServiceLogger.Instance.LogInfoMessage("Capture stream reader thread is now stopped.");
        }

        /// <summary>
        /// Managed work runs only on the first call with _disposing true. The stream is destroyed
        /// before the audio client is disposed, because stopping the stream goes through the
        /// client.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if (false == m_disposed)
            {
                if (_disposing)
                {
                    DestroyStream();
                    m_audioClient.Dispose();
                }
            }
            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
