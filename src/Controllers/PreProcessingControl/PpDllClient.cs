/*
 * Runs captured multi-channel audio through a native preprocessing library and writes its
 * single-channel output into this client's own circular buffer. InitializeMethod picks the real or
 * dummy wrapper, sizes and initializes the native instance, and fixes the chunk sizes.
 * SendConfigBlob then applies settings to that instance, and ResetMethod and UninitializeMethod
 * reset or release it. For each buffer, ProcessMethod gets the unread region from
 * PrepareInputData. On a new detection, PrepareInputData refreshes the latency and decides whether
 * a one-shot burst pass is tried before the chunk-by-chunk pass. Output bytes that cover the
 * reported latency are dropped before writing, and the base read pointer advances by the input
 * consumed.
 */
using System;
using System.Linq;
using MiteRia.ControlModuleWrapper;
using System.Diagnostics;
using MiteRia.DataTypes.Preprocessing;
using MiteRia.DataTypes.StreamingSession;
using MiteRia.DataTypes;
using MiteRia.Misc;
using MiteRia.Logger;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class PpDllClient : StreamingClient, IPpDllClient
    {
        public const uint PpBufferSize = 1 * 64 * 1000 * 10; // 10 sec
        /// <summary>
        /// Processing chunk length in 10 ms units, so 5 means 50 ms; it sets the chunk length given
        /// to the library and the chunk byte sizes computed in InitializeMethod.
        /// </summary>
        public const int PpChunkSizeIn10ms = 5;
        /// <summary>
        /// CheckBurstConditions requires the key phrase to begin later than this many milliseconds
        /// into the input.
        /// </summary>
        public const uint MinimumBurstOnsetInMs = 500; // ms

        IPpDllClientWrapper m_ppClientWrapper = null;
        IPpDllClientWrapper m_dummyPpClientWrapper = null;
        /// <summary>
        /// Points at one of the two wrappers above from a successful InitializeMethod until
        /// UninitializeMethod clears it.
        /// </summary>
        IPpDllClientWrapper m_currentPpClientWrapper = null;

        /// <summary>
        /// Kept so ResetMethod can reinitialize the native instance with the same settings;
        /// m_configBlob likewise lets it resend the last accepted blob.
        /// </summary>
        IntelSstBasicConfigurationWrapper m_currentConfiguration = null;
        byte[] m_configBlob = null;
        /// <summary>
        /// Although the note says ms, once CheckPreProcessingLatency succeeds this holds the number
        /// of output bytes still to be discarded.
        /// </summary>
        int m_latency = 0; // latency in ms
        
        /// <summary>
        /// Scratch copy for chunks that wrap past the end of the circular input; each array is
        /// paired with a region over it, and PrepareBuffer replaces both together.
        /// </summary>
        byte[] m_overlappedDataBuffer = null;
        ManagedMemoryRegion m_overlappedDataBufferPtr = null;
        byte[] m_outputBuffer = null;
        ManagedMemoryRegion m_outputBufferPtr = null;

        /// <summary>
        /// Native instance memory, sized by IntelSstPreProcGetSize and passed to every wrapper
        /// call.
        /// </summary>
        ManagedMemoryRegion m_ppObject = null;
        ICLogger m_ppLogger;

        WaveFormat m_inputFormat = null; // multiplexed format
        WaveFormat m_outputFormat = null;
        /// <summary>
        /// Bytes of multiplexed input and of output per processing chunk, set only at the end of a
        /// successful InitializeMethod.
        /// </summary>
        uint m_mixedInputChunkDataSize = 0;
        int m_outputChunkDataSize = 0;

        /// <summary>
        /// Set by PrepareInputData on a new detection and cleared after every ProcessMethod, so a
        /// burst pass is tried at most once per detection.
        /// </summary>
        bool m_doBurstProcess = false;
        bool m_isConfigured = false;
        bool m_isDisposed = false;

        public bool IsConfigured
        {
            get
            {
                // The dummy wrapper, chosen when no mic array geometry is given, counts as
                // configured without a blob; before initialization the current wrapper is null, so
                // only m_isConfigured decides.
                return m_isConfigured || m_currentPpClientWrapper == m_dummyPpClientWrapper;
            }
        }

        /// <summary>
        /// The buffer name gets a Pp suffix, and the dummy wrapper is created here so
        /// InitializeMethod can fall back to it.
        /// </summary>
        public PpDllClient(string _clientName, IPpDllClientWrapper _clientWrapper, ICircularBuffer<byte> _buffer = null)
            : base(_clientName + "Pp", PpBufferSize, _buffer)
        {
            m_ppClientWrapper = _clientWrapper;
            m_dummyPpClientWrapper = new DummyPpDllClientWrapper();
            m_isDisposed = false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does any work; Uninitialize runs only on explicit disposal, and the
        /// flag is set in either case.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if (m_isDisposed)
            {
                return;
            }

            if (_disposing)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Disposing pp dll client.",
                    ServiceLogComponentsMask.AudioService);
                Uninitialize();
            }

            m_isDisposed = true;
        }

        /// <summary>
        /// Requires initialization and a non-null blob. An empty blob is not sent to the library
        /// but is still stored and marks the client configured. A rejected blob leaves the previous
        /// blob and flag unchanged. The stored blob is what ResetMethod resends.
        /// </summary>
        public IntelSstPpErrorCodes SendConfigBlob(byte[] _configBlob)
        {
            return LogAndInvoke(() =>
            {
                IntelSstPpErrorCodes status = IntelSstPpErrorCodes.INTEL_SST_SUCCESS;

                if (!VerifyIfInitialized())
                {
                    status = IntelSstPpErrorCodes.INTEL_SST_FAILURE;
                    goto FinishLabel;
                }

                if (_configBlob == null)
                {
                    AudioServiceLogger.Instance.LogMessage("Invalid config blob passed.",
                        EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                    status = IntelSstPpErrorCodes.INTEL_SST_INVALID_PARAMETER;
                    goto FinishLabel;
                }

                if (!_configBlob.Any())
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Empty pp dll config blob.", 
                        ServiceLogComponentsMask.Preprocessing);
                }
                else
                {
                    status = m_currentPpClientWrapper.IntelSstPreProcSetConfig(m_ppObject, _configBlob);

                    if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
                    {
                        AudioServiceLogger.Instance.LogMessage("Failed to set PP DLL configuration!", 
                            EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                        goto FinishLabel;
                    }
                }

                m_configBlob = _configBlob;
                m_isConfigured = true;

            FinishLabel:
                return status;
            },
                EventLogEntryType.Information
            );
        }

        /// <summary>
        /// Returns success without change if already initialized. Any failure leaves IsInitialized
        /// false, and once native initialization has been attempted it also leaves m_ppObject null.
        /// </summary>
        protected override IntelSstPpErrorCodes InitializeMethod(uint _micChannelsCount, uint _refChannelsCount, ushort _inputContainerSize, ushort _outputContainerSize, INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? _micArrayGeometry = null)
        {
            var status = IntelSstPpErrorCodes.INTEL_SST_SUCCESS;

            if (IsInitialized)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Already initialized.",
                    ServiceLogComponentsMask.Preprocessing);
                goto FinishLabel;
            }

            // With geometry the real library is used; without it the dummy wrapper handles every
            // native call.
            m_currentPpClientWrapper = _micArrayGeometry != null ?
                m_ppClientWrapper : m_dummyPpClientWrapper;

            AudioServiceLogger.Instance.LogInfoMessage(string.Format("Initializing preprocessing dll: {0} ch + {1} ref ch.", _micChannelsCount, _refChannelsCount)
                + string.Format(" Bit depth: input {0}, output {1}, array type: {2}.", 
                    _inputContainerSize, _outputContainerSize, _micArrayGeometry != null),
                ServiceLogComponentsMask.Preprocessing);

            m_inputFormat = new SpeechFormat(_micChannelsCount + _refChannelsCount, _inputContainerSize);
            // Output is built like the input format but with the output container size and then
            // reduced to one channel, which CalculateOutputDataSize mirrors by dividing by the
            // input channel count.
            m_outputFormat = new SpeechFormat(_micChannelsCount + _refChannelsCount, _outputContainerSize)
            {
                Channels = 1,
            };

            m_currentConfiguration = new IntelSstBasicConfigurationWrapper()
            {
                InputChannelsCount = (int)_micChannelsCount,
                MultiplexedFormat = m_inputFormat.ToWaveFormatEx(),
                OutputFormat = m_outputFormat.ToWaveFormatEx(),
                ProcessingChunkIn10ms = PpChunkSizeIn10ms,
            };

            if (_micArrayGeometry != null)
            {
                m_currentConfiguration.MicArrayGeometry = _micArrayGeometry.Value.ToFixedSizeArrayWrapper();
            }

            status = m_currentPpClientWrapper.IntelSstPreProcGetSize(
                m_currentConfiguration,
                out int ppObjectSize);
            if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
            {
                AudioServiceLogger.Instance.LogMessage("Failed to get preprocessing object size.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                goto FinishLabel;
            }

            AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Pp instance object size: {0}.", ppObjectSize),
                ServiceLogComponentsMask.Preprocessing);

            // A positive size means the caller supplies the instance memory. A size of zero leaves
            // an empty region that native initialization must give a pointer, and this is checked
            // afterwards.
            if (ppObjectSize > 0)
            {
                m_ppObject = new ManagedMemoryRegion(new byte[ppObjectSize]);
                if (m_ppObject.Memory.Data.Equals(IntPtr.Zero))
                {
                    AudioServiceLogger.Instance.LogMessage("Failed to allocate memory for pp instance.",
                        EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                    // memory will be freed while releasing this ptr, no need to do it explicitly
                }
            }
            else
            {
                // use default value
                m_ppObject = new ManagedMemoryRegion(
                    new MemoryRegion()
                    {
                        Data = IntPtr.Zero,
                        Size = 0
                    });
            }

            m_ppLogger = new ICLogger();

            status = m_currentPpClientWrapper.IntelSstPreProcInitialize(
                m_ppObject,
                m_currentConfiguration,
                ref m_ppLogger);

            if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
            {
                AudioServiceLogger.Instance.LogMessage("Failed to initialize preprocessing client.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                m_ppObject = null;
                goto FinishLabel;
            }

            // Post-initialization checks: a caller-allocated region must still be valid, and an
            // empty region must have been given a pointer.
            if ((ppObjectSize > 0) && (!m_ppObject.IsValid()))
            {
                AudioServiceLogger.Instance.LogMessage("Pp object ptr changed during initialization.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                m_ppObject = null;
                status = IntelSstPpErrorCodes.INTEL_SST_FAILURE;
                goto FinishLabel;
            }
            else if ((ppObjectSize == 0) && (m_ppObject.Memory.Data.Equals(IntPtr.Zero)))
            {
                AudioServiceLogger.Instance.LogMessage("Pp object ptr not assigned during initialization.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                m_ppObject = null;
                status = IntelSstPpErrorCodes.INTEL_SST_FAILURE;
                goto FinishLabel;
            }

            // Each chunk holds 50 ms of data; for example, at 64000 bytes per second the input
            // chunk is 64000 * 5 / 100 = 3200 bytes.
            m_mixedInputChunkDataSize = m_inputFormat.AverageBytesPerSecond * PpChunkSizeIn10ms / 100;
            m_outputChunkDataSize = (int)m_outputFormat.AverageBytesPerSecond * PpChunkSizeIn10ms / 100;

            AudioServiceLogger.Instance.LogInfoMessage(
				"Pp instance object memory: 0x" + m_ppObject.Memory.Data.ToString("X8") + ", "
                + string.Format("Mixed input chunk data size: {0}, ", m_mixedInputChunkDataSize)
                + string.Format("Output chunk data size: {0}.", m_outputChunkDataSize),
                ServiceLogComponentsMask.Preprocessing);

            // Set only on full success, so the process, reset and release paths that call
            // VerifyIfInitialized do nothing after a failed start.
            IsInitialized = true;
        FinishLabel:
            return status;
        }

        /// <summary>
        /// When not initialized, this reports success and does nothing. Otherwise it resets the
        /// base state first and then the native instance. If the native reset fails, the instance
        /// is released and reinitialized in place with the stored configuration and logger, and the
        /// last accepted blob is resent; the result of that resend does not change the returned
        /// status.
        /// </summary>
        protected override IntelSstPpErrorCodes ResetMethod()
        {
            if (!VerifyIfInitialized())
            {
                return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
            }

            base.ResetMethod();

            IntelSstPpErrorCodes status = m_currentPpClientWrapper.IntelSstPreProcReset(m_ppObject);
            if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
            {
                m_currentPpClientWrapper.IntelSstPreProcRelease(m_ppObject);

                status = m_currentPpClientWrapper.IntelSstPreProcInitialize(
                    m_ppObject,
                    m_currentConfiguration,
                    ref m_ppLogger);
                if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
                {
                    AudioServiceLogger.Instance.LogMessage("Failed to reinitialize instance during resetting client.",
                        EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                    goto FinishLabel;
                }

                if (m_configBlob != null)
                {
                    SendConfigBlob(m_configBlob);
                }
            }

        FinishLabel:
            return status;
        }

        /// <summary>
        /// Base cleanup runs first, and the native release happens before the instance memory and
        /// wrapper are dropped, because the release call needs both. Clearing the wrapper makes
        /// IsConfigured false again.
        /// </summary>
        protected override void UninitializeMethod()
        {
            if (VerifyIfInitialized())
            {
                AudioServiceLogger.Instance.LogInfoMessage("Releasing pp dll client instance.",
                    ServiceLogComponentsMask.Preprocessing);
                
                base.UninitializeMethod();

                m_configBlob = null;
                m_currentConfiguration = null;
                m_currentPpClientWrapper.IntelSstPreProcRelease(m_ppObject);

                m_ppObject = null;
                m_isConfigured = false;
                m_currentPpClientWrapper = null;
                m_inputFormat = null;
                m_outputFormat = null;
                m_outputBuffer = null;
                m_overlappedDataBuffer = null;
                m_overlappedDataBufferPtr = null;
            }
        }

        /// <summary>
        /// Fails if not initialized or if no input is available. A flagged burst pass falls back to
        /// chunked processing on any failure, and the flag is cleared whatever the outcome. On
        /// success the read pointer advances by the input bytes consumed, even when they yield no
        /// output bytes.
        /// </summary>
        protected override IntelSstPpErrorCodes ProcessMethod(BufferMetadata _bufferMetadata,
            DetectionData _detectionData)
        {
            if (!VerifyIfInitialized())
            {
                return IntelSstPpErrorCodes.INTEL_SST_FAILURE;
            }

            ManagedMemoryRegion inputData =  PrepareInputData(_bufferMetadata, ref _detectionData,
                out uint inputDataLength, out uint inputStartPositionInBuffer);
            if (inputData == null)
            {
                AudioServiceLogger.Instance.LogMessage("Invalid input data.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return IntelSstPpErrorCodes.INTEL_SST_FAILURE;
            }

            IntelSstPpErrorCodes status = IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
            uint preprocessedDataSize = 0;

            if (m_doBurstProcess)
            {
                status = PreProcBurstProcess(inputDataLength, inputStartPositionInBuffer, inputData.Memory,
                    _detectionData, out preprocessedDataSize);
                
                if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
                {
                    if (status == IntelSstPpErrorCodes.INTEL_SST_OPERATION_NOT_SUPPORTED)
                    {
                        AudioServiceLogger.Instance.LogInfoMessage("Burst process not supported.",
                            ServiceLogComponentsMask.Preprocessing);
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogWarningMessage(
                            string.Format("Burst process failed with status: {0}. Retrying normal processing.", status),
                            ServiceLogComponentsMask.Preprocessing);
                    }

                    status = PreProcProcess(inputDataLength, inputStartPositionInBuffer, inputData.Memory,
                        out preprocessedDataSize);
                }
            }
            else
            {
                status = PreProcProcess(inputDataLength, inputStartPositionInBuffer, inputData.Memory,
                    out preprocessedDataSize);
            }

            m_doBurstProcess = false;

            if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
            {
                AudioServiceLogger.Instance.LogMessage(string.Format(
                    "Preprocessing failed with error code: {0}", status),
                    EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                goto FinishLabel;
            }

            // Converts the input bytes consumed into the number of output bytes the library wrote
            // to m_outputBuffer.
            uint preprocessedData = CalculateOutputDataSize(preprocessedDataSize);
            var preprocData = m_outputBuffer.Take((int)preprocessedData);

            m_inputBufferReadPtr += preprocessedDataSize;
            AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("Current write position: {0}, start position: {1}, readPtr: {2}",
                    _bufferMetadata.CurrentWritePosition, inputStartPositionInBuffer, m_inputBufferReadPtr),
                ServiceLogComponentsMask.Preprocessing);

            if (preprocessedData == 0)
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Not enough data.",
                    ServiceLogComponentsMask.Preprocessing);
                goto FinishLabel;
            }

            // Latency bytes are dropped from the front of the output. For example, with latency
            // 1000 and 800 output bytes, all 800 are skipped and 200 remain; a next call with 800
            // bytes writes the last 600 and clears the latency.
            if (preprocessedData <= m_latency)
            {
                m_latency -= (int)preprocessedData;
                AudioServiceLogger.Instance.LogVerboseMessage(
                    string.Format("Skipping data due to preprocessing latency, preprocessed data: {0}, latency remaining {1}",
                    preprocessedData, m_latency),
                    ServiceLogComponentsMask.Preprocessing);
            }
            else
            {
                m_buffer.WriteData(preprocData.Skip(m_latency));

                AudioServiceLogger.Instance.LogVerboseMessage(
                    string.Format("Preprocessed data: {0}, preprocessed data copied: {1}",
                    preprocessedDataSize, preprocessedData - m_latency),
                    ServiceLogComponentsMask.Preprocessing);

                if (m_latency > 0)
                {
                    AudioServiceLogger.Instance.LogVerboseMessage(
                    string.Format("Data skipped due to preprocessing latency: {0}", m_latency),
                    ServiceLogComponentsMask.AudioService);
                    m_latency = 0;
                }
            }

        FinishLabel:
            return status;
        }

        /// <summary>
        /// The comparison is taken before the base call, so it checks against the detection held
        /// before this buffer; latency and burst conditions are re-evaluated only when that
        /// differs.
        /// </summary>
        protected override ManagedMemoryRegion PrepareInputData(BufferMetadata _bufferMetadata,
            ref DetectionData _detectionData, out uint _dataLength, out uint _startPositionInBuffer)
        {
            bool forceProcess = (m_detectionData == null || !m_detectionData.Equals(_detectionData));

            ManagedMemoryRegion inputData = base.PrepareInputData(_bufferMetadata, ref _detectionData,
                out _dataLength, out _startPositionInBuffer);

            if (inputData != null && forceProcess)
            {
                // Look for latency only when detection changes. This is to avoid requesting latency
                // for every detection.
                CheckPreProcessingLatency();

                m_doBurstProcess = CheckBurstConditions(inputData.Memory.Size, _detectionData.KeyPhraseBegin,
                    _detectionData.KeyPhraseEnd);
            }

            return inputData;
        }

        /// <summary>
        /// On success, the library's millisecond latency is converted to output bytes; for example,
        /// 32000 output bytes per second gives 32000 / 1000 = 32 bytes per ms, so 20 ms becomes 640
        /// bytes. Any failure sets the latency to zero, so no output is dropped.
        /// </summary>
        void CheckPreProcessingLatency()
        {
            IntelSstPpErrorCodes status = m_currentPpClientWrapper.IntelSstPreProcGetLatency(m_ppObject,
                out m_latency);
            if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
            {
                if (status == IntelSstPpErrorCodes.INTEL_SST_OPERATION_NOT_SUPPORTED)
                {
                    AudioServiceLogger.Instance.LogVerboseMessage("Get latency not supported.",
                        ServiceLogComponentsMask.Preprocessing);
                }
                else
                {
                    AudioServiceLogger.Instance.LogMessage(
                        string.Format("Failed to get preprocessing latency! Error code: {0}", status),
                        EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                }
                m_latency = 0; // disable overwriting
            }
            else
            {
                m_latency *= (int)m_outputFormat.AverageBytesPerSecond / 1000; // convert ms to bytes
                AudioServiceLogger.Instance.LogInfoMessage(
                    string.Format("Preprocessing latency: {0}", m_latency),
                    ServiceLogComponentsMask.Preprocessing);
            }
        }

        /// <summary>
        /// Processes whole chunks only: 7000 bytes with 3200-byte chunks gives 6400 bytes in two
        /// calls and leaves 600 unread for a later buffer. The input position wraps modulo the
        /// region size, while output is written contiguously in m_outputChunkDataSize steps. A
        /// native error returns at once, with _preprocessedDataSize counting only the chunks
        /// finished before it.
        /// </summary>
        IntelSstPpErrorCodes PreProcProcess(uint _inputDataLength, uint _inputStartPositionInBuffer, MemoryRegion _inputData,
            out uint _preprocessedDataSize)
        {
            uint inputBufferLength = _inputDataLength - _inputDataLength % m_mixedInputChunkDataSize;
            PrepareBuffer(ref m_outputBuffer, CalculateOutputDataSize(inputBufferLength), ref m_outputBufferPtr);

            IntelSstPpErrorCodes status = IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
            ManagedMemoryRegion outputBuffer = new ManagedMemoryRegion(m_outputBuffer);
            int outputBufferWrPos = 0;
            _preprocessedDataSize = 0;

            while (_preprocessedDataSize < inputBufferLength)
            {
                var preProcInput = new IntelSstInput()
                {
                    MultiplexedData = GetMultiplexedDataPtr(_inputData, _inputStartPositionInBuffer, m_mixedInputChunkDataSize)
                };

                status = m_currentPpClientWrapper.IntelSstPreProcProcess(m_ppObject,
                    preProcInput, IntPtr.Add(outputBuffer.Memory.Data, outputBufferWrPos));
                if (status != IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
                {
                    AudioServiceLogger.Instance.LogMessage(
                        string.Format(
                          "PreProcProcess: failed to process data, error code: {0}", status), 
                        EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                    return status;
                }

                outputBufferWrPos += m_outputChunkDataSize;

                _inputStartPositionInBuffer += m_mixedInputChunkDataSize;
                _inputStartPositionInBuffer %= _inputData.Size;
                _preprocessedDataSize += m_mixedInputChunkDataSize;
                _inputDataLength -= m_mixedInputChunkDataSize;

                AudioServiceLogger.Instance.LogVerboseMessage(
                    string.Format("PreProc finished: {0}, data remaining: {1}.", 
                    m_mixedInputChunkDataSize, _inputDataLength),
                    ServiceLogComponentsMask.Preprocessing);
            }

            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        /// <summary>
        /// Passes the whole input to the library in one call, together with the key phrase bounds,
        /// all in 10 ms units. The byte length is rebuilt from the truncated 10 ms count, so any
        /// trailing partial 10 ms stays unconsumed. _preprocessedDataSize stays zero unless the
        /// call succeeds.
        /// </summary>
        IntelSstPpErrorCodes PreProcBurstProcess(uint _inputDataLength, uint _inputStartPositionInBuffer, MemoryRegion _inputData,
            DetectionData _detectionData, out uint _preprocessedDataSize)
        {
            _preprocessedDataSize = 0;

            int inputBufferLengthIn10ms = m_inputFormat.BytesToMs(_inputDataLength) / 10;
            int keyPhraseBeginIn10ms = m_inputFormat.BytesToMs(_detectionData.KeyPhraseBegin) / 10;
            int keyPhraseEndIn10ms = m_inputFormat.BytesToMs(_detectionData.KeyPhraseEnd) / 10;
            uint inputBufferLength = (uint)inputBufferLengthIn10ms * m_inputFormat.AverageBytesPerSecond / 100;

            PrepareBuffer(ref m_outputBuffer, CalculateOutputDataSize(_inputDataLength), ref m_outputBufferPtr);

            AudioServiceLogger.Instance.LogVerboseMessage(
                  "Burst data:\n"
                  + string.Format("\tData length in 10ms: {0}\n", inputBufferLengthIn10ms)
                  + string.Format("\tKey phrase begin in 10ms: {0}\n", keyPhraseBeginIn10ms)
                  + string.Format("\tKey phrase end in 10ms: {0}\n", keyPhraseEndIn10ms)
                  + string.Format("\tInput data length: {0}", inputBufferLength),
                  ServiceLogComponentsMask.Preprocessing);

            var preProcInput = new IntelSstInput()
            {
                MultiplexedData = GetMultiplexedDataPtr(_inputData, _inputStartPositionInBuffer, inputBufferLength),
            };

            var burstParams = new IntelSstBurstInput()
            {
                InputData = preProcInput,
                KeyPhraseBeginIn10ms = keyPhraseBeginIn10ms,
                KeyPhraseEndIn10ms = keyPhraseEndIn10ms,
                BurstSizeIn10ms = inputBufferLengthIn10ms,
            };

            // Writes into the region paired with m_outputBuffer, which ProcessMethod reads
            // afterwards.
            var status = m_currentPpClientWrapper.IntelSstPreProcBurstProcess(m_ppObject,
                burstParams, m_outputBufferPtr.Memory.Data);
            if (status == IntelSstPpErrorCodes.INTEL_SST_SUCCESS)
            {
                _preprocessedDataSize = inputBufferLength;
                AudioServiceLogger.Instance.LogVerboseMessage(
                    string.Format("PreProcBurstProcess finished, bytes processed: {0}.", 
                    _preprocessedDataSize),
                    ServiceLogComponentsMask.Preprocessing);
            }

            return status;
        }

        /// <summary>
        /// The key phrase must start more than MinimumBurstOnsetInMs into the input, begin before
        /// it ends, and end inside the buffer. For example, a begin at 600 ms passes this first
        /// test, while a begin at exactly 500 ms fails because the comparison is strict.
        /// </summary>
        bool CheckBurstConditions(uint _inputBufferSize, uint _keyPhraseBegin, uint _keyPhraseEnd)
        {
            int keyPhraseBeginInMs = m_inputFormat.BytesToMs(_keyPhraseBegin);

            AudioServiceLogger.Instance.LogVerboseMessage(
                "Burst conditions:\n"
                + string.Format("\tKeyPhraseBeginInMs: {0}, required {1}\n", keyPhraseBeginInMs, MinimumBurstOnsetInMs)
                + string.Format("\tKeyPhraseBegin: {0}\n", _keyPhraseBegin)
                + string.Format("\tKeyPhraseEnd: {0}\n", _keyPhraseEnd)
                + string.Format("\tBuffer size: {0}", _inputBufferSize),
                ServiceLogComponentsMask.Preprocessing);

            return MinimumBurstOnsetInMs < keyPhraseBeginInMs
                && _keyPhraseBegin < _keyPhraseEnd
                && _keyPhraseEnd < _inputBufferSize;
        }

        /// <summary>
        /// Logs an error whenever it returns false.
        /// </summary>
        bool VerifyIfInitialized()
        {
            bool initialized = false;
            if (!IsInitialized)
            {
                AudioServiceLogger.Instance.LogMessage("Pp client not initialized.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing);
                goto FinishLabel;
            }

            initialized = true;
        FinishLabel:
            return initialized;
        }

        /// <summary>
        /// Returns a pointer straight into the circular input when the span stays before its end.
        /// Otherwise it copies the span, wrapping around, into the reusable overlapped buffer,
        /// whose contents the next wrapping span overwrites.
        /// </summary>
        IntPtr GetMultiplexedDataPtr(MemoryRegion _inputData, uint _startPosition, uint _dataLength)
        {
            if (_startPosition + _dataLength > _inputData.Size)
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Buffer overlapped.",
                    ServiceLogComponentsMask.Preprocessing);

                PrepareBuffer(ref m_overlappedDataBuffer, _dataLength, ref m_overlappedDataBufferPtr);
                CircularBuffer.CopyBufferData(_inputData.Data, _inputData.Size, _startPosition, m_overlappedDataBuffer,
                    0, _dataLength);
                return m_overlappedDataBufferPtr.Memory.Data;
            }

            return IntPtr.Add(_inputData.Data, (int)_startPosition);
        }

        /// <summary>
        /// Grows only: the array and its region are replaced together when the array is missing or
        /// too small, and both are kept otherwise.
        /// </summary>
        void PrepareBuffer(ref byte[] _buffer, uint _requiredSize, ref ManagedMemoryRegion _ptr)
        {
            if (_buffer == null
                || _buffer.Length < _requiredSize)
            {
                _buffer = new byte[_requiredSize];
                _ptr = new ManagedMemoryRegion(_buffer);
            }
        }

        /// <summary>
        /// Maps multiplexed input bytes to single-channel output bytes; for example, 3200 input
        /// bytes at 16 bits in and out with 4 channels give 3200 * 16 / 16 / 4 = 800.
        /// </summary>
        uint CalculateOutputDataSize(uint _preprocessedData)
        {
            return _preprocessedData * m_outputFormat.BitsPerSample
                / m_inputFormat.BitsPerSample
                / m_inputFormat.Channels;
        }
    }
}
