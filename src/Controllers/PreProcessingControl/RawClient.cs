/*
 * Passes captured input unchanged into its own circular buffer, named with a Raw suffix, and
 * advances the shared read pointer the same way the preprocessing client does.
 */
using System;
using System.Diagnostics;
using MiteRia.DataTypes;
using MiteRia.DataTypes.Preprocessing;
using MiteRia.DataTypes.StreamingSession;
using System.Linq;
using MiteRia.Misc;
using MiteRia.Logger;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class RawClient : StreamingClient
    {
        public const uint RawBufferSize = 1 * 64 * 1000 * 60; // 1 min

        public RawClient(string _clientName, ICircularBuffer<byte> _rawBuffer = null)
        : base(_clientName + "Raw", RawBufferSize, _rawBuffer)
        {
        }

        /// <summary>
        /// Copies every unread byte in one pass. A span that runs past the end of the circular
        /// input is first gathered into a temporary array; otherwise the span is taken straight
        /// from the data array. The read pointer then advances by the full length, so nothing is
        /// left over for a later call.
        /// </summary>
        protected override IntelSstPpErrorCodes ProcessMethod(BufferMetadata _bufferMetadata, DetectionData _detectionData)
        {
            ManagedMemoryRegion inputData =  PrepareInputData(_bufferMetadata, ref _detectionData,
                out uint inputDataLength, out uint inputStartPositionInBuffer);
            if (inputData == null)
            {
                AudioServiceLogger.Instance.LogMessage("Invalid input data.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return IntelSstPpErrorCodes.INTEL_SST_FAILURE;
            }

            if (inputStartPositionInBuffer + inputDataLength > inputData.Memory.Size)
            {
                byte[] tempBuffer = new byte[inputDataLength];
                CircularBuffer.CopyBufferData(inputData.Memory.Data, inputData.Memory.Size,
                    inputStartPositionInBuffer, tempBuffer, 0, inputDataLength);

                m_buffer.WriteData(tempBuffer);
            }
            else
            {
                m_buffer.WriteData(
                    inputData
                        .GetDataArray()
                        .Skip((int)inputStartPositionInBuffer)
                        .Take((int)inputDataLength)
                );
            }

            AudioServiceLogger.Instance.LogVerboseMessage(
                string.Format("Raw data bytes copied: {0}", inputDataLength),
                ServiceLogComponentsMask.Preprocessing);

            m_inputBufferReadPtr += inputDataLength;
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }
    }
}
