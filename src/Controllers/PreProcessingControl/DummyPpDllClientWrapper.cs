/*
 * Stands in for the native pre-processing library. It reports zero memory and zero latency, and it
 * accepts any config blob. Its Process call only narrows each frame of the multiplexed input to
 * the output sample width by copying bytes. Initialize must run before Process, because it sets
 * the input frame size, the skip offset, the 50 ms chunk size and the output format that Process
 * reads.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;
using MiteRia.DataTypes.Preprocessing;
using MiteRia.Logger;
using MiteRia.ControlModuleWrapper;

namespace MiteRia.Controllers.PreProcessingControl
{
    public sealed class DummyPpDllClientWrapper : IPpDllClientWrapper, IDisposable
    {
        #region Private members

        private uint m_inputFrameSize;
        private int m_numberOfBytesToSkip;
        private WaveFormat m_outputFormat;
        private uint m_mixedInputChunkDataSize;
        #endregion

        #region Destructor
        public void Dispose()
        {
            // Release all resources
            m_outputFormat = null;
        }
        #endregion

        #region Public API

        public IntelSstPpErrorCodes GetPreProcLatency(ref int _latency)
        {
            _latency = 0;
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        public IntelSstPpErrorCodes IntelSstPreProcGetSize(IntelSstBasicConfigurationWrapper _configuration, out int _memorySize)
        {
            _memorySize = 0;
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        public IntelSstPpErrorCodes IntelSstPreProcInitialize(ManagedMemoryRegion _instanceMemory, IntelSstBasicConfigurationWrapper _configuration, ref ICLogger _logger)
        {
            m_outputFormat = new WaveFormat(_configuration.OutputFormat.Value);
            // Worked example: 32-bit mono input at 16000 Hz gives nBlockAlign 4 and 64000 bytes
            // per second. With 16-bit output, (32-16)/8 = 2 bytes are skipped per frame, and the
            // chunk is 64000*5/100 = 3200 bytes. Integer division truncates both results.
            CalrinoAudioTypes.WaveFormatEx mixedInputFormat = _configuration.MultiplexedFormat.Value;

            // Calculate input frame size
            m_inputFrameSize = mixedInputFormat.nBlockAlign;

            // Calculate how many of MSB bytes want to filter out
            m_numberOfBytesToSkip = (int)(mixedInputFormat.wBitsPerSample - m_outputFormat.BitsPerSample) / 8;

            // Set chunk data size to 50ms of mixed-in
            m_mixedInputChunkDataSize = (mixedInputFormat.nAvgBytesPerSec * 5) / 100;

            // The chunk size is written into the Data pointer field of the instance memory itself.
            // The "Object ptr" logged below therefore shows that number in hex, not an allocated
            // address.
            _instanceMemory.Memory.Data = (IntPtr)m_mixedInputChunkDataSize;

            AudioServiceLogger.Instance.LogVerboseMessage("DummyPpDllClient:\n" +
                $"\tInput frame size: {m_inputFrameSize}\n" +
                $"\tNumber of bytes to skip: {m_numberOfBytesToSkip}\n" +
                $"\tInput chunk data size: {m_mixedInputChunkDataSize}\n" +
                $"\tObject ptr: 0x{_instanceMemory.Memory.Data.ToString("X8")}", ServiceLogComponentsMask.Preprocessing);

            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        public IntelSstPpErrorCodes IntelSstPreProcSetConfig(ManagedMemoryRegion _instanceMemory, byte[] _configBlob)
        {
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        public IntelSstPpErrorCodes IntelSstPreProcGetLatency(ManagedMemoryRegion _instanceMemory, out int _msLatency)
        {
            _msLatency = 0;
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        public IntelSstPpErrorCodes IntelSstPreProcProcess(ManagedMemoryRegion _instanceMemory, IntelSstInput _input, IntPtr _outputData)
        {
            // Wraps exactly m_mixedInputChunkDataSize bytes at the input pointer and reads them
            // into a managed array, so the caller must supply at least one full 50 ms chunk.
            ManagedMemoryRegion mixedInputMemory = new ManagedMemoryRegion(new MemoryRegion { Data = _input.MultiplexedData, Size = m_mixedInputChunkDataSize });
            byte[] mixedInput = mixedInputMemory.GetDataArray();
            uint iteration = 0;
            uint frameSize = m_outputFormat.BlockAlign;
            // Integer division means a partial frame at the end of the chunk is not copied. With a
            // 3200-byte chunk and 4-byte frames this gives 800 iterations.
            uint iterationCount = m_mixedInputChunkDataSize / m_inputFrameSize;

            for (; iteration < iterationCount; ++iteration)
            {
                // Copies output BlockAlign bytes, starting m_numberOfBytesToSkip bytes into each
                // input frame, and writes them back to back into the output. The output buffer
                // therefore needs iterationCount times output BlockAlign bytes, for example 800 *
                // 2 = 1600.
                Marshal.Copy(mixedInput, (int)(iteration * m_inputFrameSize + m_numberOfBytesToSkip), IntPtr.Add(_outputData, (int)(iteration * frameSize)),
                    (int)frameSize);
            }

            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        public IntelSstPpErrorCodes IntelSstPreProcBurstProcess(ManagedMemoryRegion _instanceMemory, IntelSstBurstInput _input, IntPtr _outputBuffer)
        {
            // Burst processing is reported as unsupported, so callers must use the per-chunk
            // Process path with this wrapper.
            return IntelSstPpErrorCodes.INTEL_SST_OPERATION_NOT_SUPPORTED;
        }

        public IntelSstPpErrorCodes IntelSstPreProcReset(ManagedMemoryRegion _instanceMemory)
        {
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        public IntelSstPpErrorCodes IntelSstPreProcRelease(ManagedMemoryRegion _instanceMemory)
        {
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }
        #endregion
    }
}
