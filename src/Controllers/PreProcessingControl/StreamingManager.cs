/*
 * Feeds speech from a circular capture buffer to two streaming clients, the pp client and the raw
 * client, and keeps a separate read pointer for each. Initialize, Reset and Uninitialize drive
 * both clients, while Configure drives only the pp client. After a detection is reported,
 * PrepareDetectionDataBuffer builds a one-off key-phrase buffer, and Process sends it to both
 * clients before any other data. Later Process calls stream the span between each read pointer and
 * the writer's position, taken from the part of the buffer after the onset section. DetectionData
 * is the shared state: its onset end offsets buffer positions until Reset or Uninitialize clears
 * it.
 */
using System;
using System.Diagnostics;
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;
using MiteRia.Logger;
using MiteRia.Misc;
using MiteRia.DataTypes.Preprocessing;
using CalrinoAudioTypes;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class StreamingManager : IStreamingManager
    {
        #region Private members

        /// <summary>
        /// Used only in log messages to tell managers apart.
        /// </summary>
        private readonly string m_paName;

        /// <summary>
        /// Always called before m_rawClient in Initialize and Process. Initialize calls it through
        /// its IStreamingClient interface.
        /// </summary>
        private IPpDllClient m_ppClient;
        private IStreamingClient m_rawClient;

        /// <summary>
        /// Key-phrase bytes sent once per detection, from offset 0 to its full size. It is null
        /// until PrepareDetectionDataBuffer builds it, and again after ResetStateValues.
        /// </summary>
        private ManagedMemoryRegion m_detectionBuffer;
        /// <summary>
        /// Region that ProcessData streams from. It starts OnsetBufferEnd bytes into the capture
        /// buffer, so its size is the buffer size minus that onset section.
        /// </summary>
        private ManagedMemoryRegion m_bufferWithoutOnset;

        private DetectionData m_detectionData;
        
        /// <summary>
        /// Absolute byte count consumed by the raw client. It grows with every client read and with
        /// the skips in PrepareInputData and PrepareBargeInData, and is never wrapped to the buffer
        /// size.
        /// </summary>
        private long m_readPtrRaw;
        private long m_readPtrPp;
        /// <summary>
        /// True while the detection buffer still has to reach the clients. While it is set, Process
        /// sends that buffer instead of streaming new data.
        /// </summary>
        private bool m_processKeyPhrase;
        /// <summary>
        /// Set once the clean-up client has accepted the key-phrase buffer, so a retry after a raw
        /// client failure sends it only to the raw client.
        /// </summary>
        private bool m_ppKeyPhraseProcessed;
        private bool m_isInitialized;

        #endregion

        #region Properties

        /// <summary>
        /// True if either client is still processing. It takes no lock.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                return (m_ppClient.IsProcessing || m_rawClient.IsProcessing);
            }
        }

        /// <summary>
        /// Reflects only the pp client, since Configure sends the config blob only there.
        /// </summary>
        public bool IsConfigured
        {
            get
            {
                return m_ppClient.IsConfigured;
            }
        }

        #region Thread-protected properties

        /// <summary>
        /// Guards the fields below. Monitor locks are re-entrant, so methods holding it can still
        /// read the locked properties.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Rejects a null client so later calls need no null checks. Detection data starts at its
        /// default value, which the code reads as no detection yet.
        /// </summary>
        public StreamingManager(string _paName, IPpDllClient _ppClient, IStreamingClient _rawClient)
        {
            if(_ppClient is null || _rawClient is null)
            {
                throw new ArgumentNullException("Invalid streaming controller arguments.");
            }

            DetectionData = new DetectionData();
            
            m_paName = _paName;

            m_ppClient = _ppClient;
            m_rawClient = _rawClient;
        }

        public bool IsInitialized
        {
            get
            {
                lock(m_lock)
                {
                    return m_isInitialized;
                }
            }

            private set
            {
                lock(m_lock)
                {
                    m_isInitialized = value;
                }
            }
        }

        public SpeechFormat SpeechInputFormat
        {
            get
            {
                lock(m_lock)
                {
                    return m_rawClient.SpeechInputFormat;
                }
            }
        }
        
        public DetectionData DetectionData
        {
            get
            {
                lock(m_lock)
                {
                    return m_detectionData;
                }
            }

            private set
            {
                lock(m_lock)
                {
                    m_detectionData = value;
                }
            }
        }

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes the pp client first and the raw client only if that succeeds. A second call
        /// while already initialized does nothing and returns success.
        /// </summary>
        public eAudioErrorCodes Initialize(uint _micChannelsCount, uint _refChannelsCount, ushort _inputContainerSize, ushort _outputContainerSize, INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? _micArrayGeometry = null)
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogVerboseMessage($"{m_paName} streaming manager initialization start.", ServiceLogComponentsMask.AudioService);

                eAudioErrorCodes result = eAudioErrorCodes.AUDIO_SUCCESS;
                
                if(IsInitialized)
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Already initialized.", ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    IsInitialized = ((IStreamingClient)m_ppClient).Initialize(_micChannelsCount, _refChannelsCount, _inputContainerSize, _outputContainerSize, _micArrayGeometry) == IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
                    if (!IsInitialized)
                    {
                        result = eAudioErrorCodes.AUDIO_ERROR_PP_CLIENT_ERROR;
                    }
                    else
                    {
                        // If the raw client fails, the pp client is uninitialized again, so a
                        // failed call never leaves only one client running.
                        IsInitialized = m_rawClient.Initialize(_micChannelsCount, _refChannelsCount, _inputContainerSize, _outputContainerSize, _micArrayGeometry) == IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
                        if (!IsInitialized)
                        {
                            m_ppClient.Uninitialize();
                            result = eAudioErrorCodes.AUDIO_ERROR_RAW_CLIENT_ERROR;
                        }
                        else
                        {
                            AudioServiceLogger.Instance.LogInfoMessage($"Speech input format:\n{SpeechInputFormat.ToString()}", ServiceLogComponentsMask.AudioService);
                        }
                    }
                }

                AudioServiceLogger.Instance.LogVerboseMessage($"{m_paName} streaming manager initialization end.", ServiceLogComponentsMask.AudioService);
                return result;
            }
        }

        /// <summary>
        /// Uninitializes both clients without checking their results. It also clears the detection,
        /// buffers and read pointers, so a later Initialize starts from zero.
        /// </summary>
        public void Uninitialize()
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Uninitializing {m_paName} assistant streaming manager.", ServiceLogComponentsMask.AudioService);
                
                IsInitialized = false;

                m_ppClient.Uninitialize();
                m_rawClient.Uninitialize();

                ResetStateValues();
            }
        }

        /// <summary>
        /// Any failure from the pp client is reported as an internal error, not as a pp client
        /// error.
        /// </summary>
        public eAudioErrorCodes Configure(byte[] _configBlob)
        {
            lock (m_lock)
            {
                bool ppConfigured = m_ppClient.SendConfigBlob(_configBlob) == IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
                
                if(!ppConfigured)
                {
                    return eAudioErrorCodes.AUDIO_ERROR_INTERNAL_ERROR;
                }

                return eAudioErrorCodes.AUDIO_SUCCESS;
            }
        }

        /// <summary>
        /// Only the first detection since the last reset builds the key-phrase buffer and the
        /// post-onset region. Any later detection (self barge-in) just replaces DetectionData, and
        /// streaming goes on from the read pointers already reached.
        /// </summary>
        public void PrepareDetectionDataBuffer(DetectionData _detectionData, BufferMetadata _bufferMetadata)
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"{m_paName} streaming manager: setting detection data.", ServiceLogComponentsMask.AudioService);
                
                if(DetectionData.Equals(new DetectionData()))
                {
                    AudioServiceLogger.Instance.LogInfoMessage("New detection data.", ServiceLogComponentsMask.AudioService);

                    m_detectionBuffer = PrepareDetectionInputData(_bufferMetadata, _detectionData);

                    // Reads DetectionData after PrepareDetectionInputData has set it. If barge-in
                    // preparation failed, it is still the default.
                    m_bufferWithoutOnset = new ManagedMemoryRegion(new MemoryRegion
                    {
                        Data = IntPtr.Add(_bufferMetadata.BufferPtr, (int)DetectionData.OnsetBufferEnd),
                        Size = _bufferMetadata.BufferSize - DetectionData.OnsetBufferEnd
                    });

                    // If the detection buffer could not be built, the key-phrase step is skipped
                    // and Process streams normally.
                    m_processKeyPhrase = null != m_detectionBuffer;

                    return;
                }

                AudioServiceLogger.Instance.LogInfoMessage("New detection data, self barge-in.", ServiceLogComponentsMask.AudioService);
                
                DetectionData = _detectionData;
            }
        }

        /// <summary>
        /// Clears local state before resetting the clients. The raw client is reset first, and if
        /// it fails the pp client is not reset at all.
        /// </summary>
        public eAudioErrorCodes Reset()
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Resetting {m_paName} streaming manager.", ServiceLogComponentsMask.AudioService);

                ResetStateValues();

                if(m_rawClient.Reset() != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
                {
                    return eAudioErrorCodes.AUDIO_ERROR_RAW_CLIENT_ERROR;
                }

                if(m_ppClient.Reset() != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
                {
                    return eAudioErrorCodes.AUDIO_ERROR_PP_CLIENT_ERROR;
                }

                return eAudioErrorCodes.AUDIO_SUCCESS;
            }
        }

        /// <summary>
        /// These pass-throughs take no lock and only forward to the client.
        /// </summary>
        public void GetPpData(IntPtr _buffer, ref uint _size)
        {
            m_ppClient.GetData(_buffer, ref _size);
        }

        public void GetRawData(IntPtr _buffer, ref uint _size)
        {
            m_rawClient.GetData(_buffer, ref _size);
        }

        /// <summary>
        /// Returns at the first client failure. That client's read pointer then stays put and the
        /// same span is retried on the next call.
        /// </summary>
        public eAudioErrorCodes Process(BufferMetadata _bufferMetadata)
        {
            lock (m_lock)
            {
                if (m_processKeyPhrase)
                {
                    // Skips the pp client on a retry after the raw client failed, so the key
                    // phrase is not sent to it twice.
                    if(!m_ppKeyPhraseProcessed)
                    {
                        if(!ProcessDetection(_bufferMetadata, m_ppClient, ref m_readPtrPp))
                        {
                            return eAudioErrorCodes.AUDIO_ERROR_PP_CLIENT_ERROR;
                        }

                        m_ppKeyPhraseProcessed = true;
                    }

                    if (!ProcessDetection(_bufferMetadata, m_rawClient, ref m_readPtrRaw))
                    {
                        return eAudioErrorCodes.AUDIO_ERROR_RAW_CLIENT_ERROR;
                    }

                    // Cleared only after both clients accept the key phrase, so a failure retries
                    // the detection buffer on the next call for the client that has not taken it.
                    m_processKeyPhrase = false;
                    m_ppKeyPhraseProcessed = false;
                }
                else
                {
                    // Each client streams from its own read pointer, so the two may be at
                    // different positions when one has read fewer bytes.
                    if(!ProcessData(_bufferMetadata, m_ppClient, ref m_readPtrPp))
                    {
                        return eAudioErrorCodes.AUDIO_ERROR_PP_CLIENT_ERROR;
                    }

                    if (!ProcessData(_bufferMetadata, m_rawClient, ref m_readPtrRaw))
                    {
                        return eAudioErrorCodes.AUDIO_ERROR_RAW_CLIENT_ERROR;
                    }
                }

                return eAudioErrorCodes.AUDIO_SUCCESS;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Works out where in m_bufferWithoutOnset a client's unread data starts and how many bytes
        /// are unread. It returns false, with both outputs zero, if the read pointer is negative or
        /// ahead of the writer.
        /// </summary>
        private bool PrepareInputData(BufferMetadata _bufferMetadata, ref long _readPtr, out uint _dataLength, out uint _startPositionInBuffer)
        {
            // With no detection set, the region is built here as the whole capture buffer.
            if (null == m_bufferWithoutOnset)
            {
                if (DetectionData.Equals(new DetectionData()))
                {
                    m_bufferWithoutOnset = new ManagedMemoryRegion(new MemoryRegion
                    {
                        Data = _bufferMetadata.BufferPtr,
                        Size = _bufferMetadata.BufferSize
                    });
                }
            }

            if (_readPtr < 0 || _bufferMetadata.CurrentWritePosition < (UInt64)_readPtr)
            {
                AudioServiceLogger.Instance.LogMessage($"Invalid data offsets, write position: {_bufferMetadata.CurrentWritePosition}, read ptr: {_readPtr}.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);

                _dataLength = 0;
                _startPositionInBuffer = 0;

                return false;
            }

            // Maps the absolute read pointer into the region past the onset section. Example:
            // buffer size 1000, onset end 200, read pointer 1700, writer at 1900: start 500,
            // length 200.
            _startPositionInBuffer = (uint)(_readPtr % (Int64)_bufferMetadata.BufferSize) - DetectionData.OnsetBufferEnd;
            _dataLength = (uint)((Int64)_bufferMetadata.CurrentWritePosition - _readPtr);

            AudioServiceLogger.Instance.LogVerboseMessage
                            (
                                $"{m_paName} streaming manager input data preparation: read ptr: {_readPtr}," + $" dataLength: {_dataLength}," + $" startPositionInBuffer: {_startPositionInBuffer}",
            ServiceLogComponentsMask.AudioService
                            );

            // The span reaches the end of the region, so the writer has wrapped. In the example,
            // with the writer at 2100, 500 + 400 ≥ 800, so the length drops to 200 and the read
            // pointer moves on to 1900, skipping the onset section.
            if (_startPositionInBuffer + _dataLength >= m_bufferWithoutOnset.Memory.Size)
            {
                // If the unread span is no longer than the onset section, there is nothing left to
                // send after the skip, and the call fails.
                if (_dataLength > DetectionData.OnsetBufferEnd)
                {
                    _dataLength = _dataLength - DetectionData.OnsetBufferEnd;
                    _readPtr += DetectionData.OnsetBufferEnd;

                    AudioServiceLogger.Instance.LogVerboseMessage(
                                        m_paName + " streaming manager:PrepareInputData buffer overlapped:\n" +
                                        $"\tdataLength: {_dataLength}\n" +
                                        $"\tbufferMetadata: {_bufferMetadata.ToString()}",
                                        ServiceLogComponentsMask.AudioService
                                        );

                }
                else
                {
                    AudioServiceLogger.Instance.LogMessage(
                                        "Buffer overlap recalculation error:\n" +
                                        $"\tData length: {_dataLength}\n" +
                                        $"\tOnset buffer: {DetectionData.OnsetBufferEnd}\n" +
                                        $"\tBuffer metadata: {_bufferMetadata.ToString()}",
                                        EventLogEntryType.Error,
                                        ServiceLogComponentsMask.AudioService
                                        );

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses barge-in handling when the key phrase ends beyond one buffer length, so the writer
        /// has wrapped. Otherwise it sends the buffer as written so far.
        /// </summary>
        private ManagedMemoryRegion PrepareDetectionInputData(BufferMetadata _bufferMetadata, DetectionData _detectionData)
        {
            ManagedMemoryRegion result = null;

            // A key-phrase end beyond the buffer size means the absolute write position has
            // already gone past one full buffer.
            if (_detectionData.KeyPhraseEnd > _bufferMetadata.BufferSize)
            {
                result = PrepareBargeInData(_bufferMetadata, _detectionData);
            }
            else
            {
                // The detection positions can be used unchanged here, and the region covers the
                // buffer from its start up to the write position.
                DetectionData = _detectionData;

                result = new ManagedMemoryRegion(new MemoryRegion
                {
                    Data = _bufferMetadata.BufferPtr,
                    Size = (uint)_bufferMetadata.CurrentWritePosition
                });
            }

            return result;
        }

        /// <summary>
        /// Copies the onset section and then everything from the key-phrase start to the writer
        /// into a new array. The read pointers are moved to the same point, and the detection is
        /// rewritten in the array's own coordinates. It returns null on inconsistent offsets.
        /// </summary>
        private ManagedMemoryRegion PrepareBargeInData(BufferMetadata _bufferMetadata, DetectionData _detectionData)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(
                                "Praparing barge in detection data:\n" +
                                $"\tCurrent write position: {_bufferMetadata.CurrentWritePosition}\n" +
                                $"\tKey phrase begin: {_detectionData.KeyPhraseBegin}\n" +
                                $"\tOnset buffer end: {_detectionData.OnsetBufferEnd}",
                                ServiceLogComponentsMask.AudioService
                                );

            // Computed before the check below. Unsigned subtraction wraps when the writer is
            // behind, so the logged value is meaningless in that case.
            UInt64 dataLength = _bufferMetadata.CurrentWritePosition - _detectionData.OnsetBufferEnd - _detectionData.KeyPhraseBegin;

            if (_bufferMetadata.CurrentWritePosition < (UInt64)_detectionData.OnsetBufferEnd + _detectionData.KeyPhraseBegin)
            {
                AudioServiceLogger.Instance.LogMessage($"Invalid data offsets, calculated data length: {dataLength}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return null;
            }

            // Offset of the key-phrase start inside the post-onset region. Example: buffer size
            // 1000, onset end 200, key phrase begins at 1500 and the writer is at 2000: skip is
            // 300 and dataLength is 300.
            Int64 srcSkipValue = (int)(_detectionData.KeyPhraseBegin % _bufferMetadata.BufferSize) - _detectionData.OnsetBufferEnd;

            if (srcSkipValue < 0)
            {
                AudioServiceLogger.Instance.LogMessage($"Failed to calculate skipped data: {srcSkipValue}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return null;
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Data skipped due to barge in buffer overlap: {srcSkipValue}", ServiceLogComponentsMask.AudioService);

            // Both read pointers move by skip plus onset end, 500 in the example. This matches the
            // key-phrase start's place in the buffer, since the copied data is then consumed from
            // there.
            m_readPtrPp += srcSkipValue + _detectionData.OnsetBufferEnd;
            m_readPtrRaw += srcSkipValue + _detectionData.OnsetBufferEnd;

            UInt32 keyPhraseLength = _detectionData.KeyPhraseEnd - _detectionData.KeyPhraseBegin;
            UInt32 keyPhraseLengthInFrames = _detectionData.KeyPhraseEndInFrames - _detectionData.KeyPhraseBeginInFrames;

            Byte[] detectionBuffer = new Byte[_detectionData.OnsetBufferEnd + dataLength];

            // The first copy fills array bytes [0, onset end) from the onset section, starting at
            // OnsetBufferBegin in the whole buffer.
            CircularBuffer.CopyBufferData(_bufferMetadata.BufferPtr, _bufferMetadata.BufferSize,
                                        _detectionData.OnsetBufferBegin, detectionBuffer, 0, _detectionData.OnsetBufferEnd);

            // Treats the bytes after the onset section as their own circular area, so the
            // key-phrase data can wrap within it. In the example, 300 bytes land at array offsets
            // 200–499.
            CircularBuffer.CopyBufferData(IntPtr.Add(_bufferMetadata.BufferPtr, (int)_detectionData.OnsetBufferEnd), _bufferMetadata.BufferSize - _detectionData.OnsetBufferEnd,
                                        (uint)srcSkipValue, detectionBuffer, _detectionData.OnsetBufferEnd, (uint)dataLength);

            // The key-phrase span keeps its length in bytes and frames but is placed right after
            // OnsetBufferEnd, matching the array layout. The onset bounds, scores and
            // discontinuity flags are carried over.
            DetectionData = new DetectionData
                (
                _detectionData.KpId,
                _detectionData.KpScore,
                _detectionData.SvScore,
                _detectionData.OnsetBufferEnd,
                _detectionData.OnsetBufferEndInFrames,
                _detectionData.OnsetBufferEnd + keyPhraseLength,
                _detectionData.OnsetBufferEndInFrames + keyPhraseLengthInFrames,
                _detectionData.OnsetBufferBegin,
                _detectionData.OnsetBufferBeginInFrames,
                _detectionData.OnsetBufferEnd,
                _detectionData.OnsetBufferEndInFrames,
                _detectionData.OnsetBufferDiscontinuous,
                _detectionData.DiscontinuityDetected
                );

            return new ManagedMemoryRegion(detectionBuffer);
        }

        /// <summary>
        /// The client consumes the whole detection buffer in one call. A negative result is a
        /// failure and leaves the read pointer unchanged.
        /// </summary>
        private bool ProcessDetection(BufferMetadata _bufferMetadata, IStreamingClient _streamingClient, ref long _readPtr)
        {
            if (null == m_detectionBuffer)
            {
                AudioServiceLogger.Instance.LogMessage("Invalid detection data.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return false;
            }

            Int32 readBytes = _streamingClient.Process(_bufferMetadata, DetectionData, m_detectionBuffer, 0, m_detectionBuffer.Memory.Size);

            if (readBytes < 0)
            {
                return false;
            }

            // The pointer moves by what the client reports it read, which may be less than the
            // buffer size.
            _readPtr += (uint)readBytes;

            return true;
        }

        /// <summary>
        /// Any bytes the client does not consume stay between the read pointer and the writer, so
        /// they are offered again on the next Process.
        /// </summary>
        private bool ProcessData(BufferMetadata _bufferMetadata, IStreamingClient _streamingClient, ref long _readPtr)
        {
            bool prepareResult = PrepareInputData(_bufferMetadata, ref _readPtr, out UInt32 dataLength, out UInt32 startPositionInBuffer);

            if(!prepareResult)
            {
                return false;
            }

            Int32 readBytes = _streamingClient.Process(_bufferMetadata, DetectionData, m_bufferWithoutOnset, startPositionInBuffer, dataLength);

            if (readBytes < 0)
            {
                return false;
            }

            _readPtr += (uint)readBytes;

            return true;
        }

        /// <summary>
        /// Restoring the default DetectionData makes the next detection count as new in
        /// PrepareDetectionDataBuffer and PrepareInputData.
        /// </summary>
        private void ResetStateValues()
        {
            DetectionData = new DetectionData();

            m_bufferWithoutOnset = null;
            m_detectionBuffer = null;

            m_processKeyPhrase = false;
            m_ppKeyPhraseProcessed = false;

            m_readPtrPp = 0;
            m_readPtrRaw = 0;
        }

        #endregion
    }
}
