/*
 * Byte ring buffer: writes arrive through the WriteData override into a private array, and GetData
 * drains buffered bytes into unmanaged memory. The read side is a running counter that is wrapped
 * only when it is used as an index, and the buffered amount is WriteOffset minus that counter. The
 * two static CopyBufferData overloads copy a span of a ring to or from unmanaged memory, splitting
 * it into two copies when the span runs past the ring's end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MiteRia.Logger;

namespace MiteRia.Misc
{
    public class CircularBuffer : CircularBufferTemplate<byte>
    {
        private readonly byte[] m_buffer;
        /// <summary>
        /// Total bytes consumed. It is not wrapped here; ReadPtr reduces it modulo the buffer size
        /// to get an array index.
        /// </summary>
        private uint m_readOffset;

        protected override uint ReadPtr => m_readOffset % m_bufferSize;

        protected override uint WriteOffset { get; set; }

        public CircularBuffer(uint _bufferSize) : base(_bufferSize)
        {
            m_buffer = new byte[_bufferSize];
        }

        /// <summary>
        /// Copies _dataLength bytes from a ring array, starting at _sourceReadOffset, into
        /// unmanaged memory. Example: ring length 16, offset 12 and length 8 copy bytes 12..15 and
        /// then 0..3. Assumes the offset lies inside the ring and the length is no larger than the
        /// ring.
        /// </summary>
        public static void CopyBufferData(byte[] _sourceBuffer, uint _sourceReadOffset, IntPtr _destinationBuffer, uint _dataLength)
        {
            if (_sourceReadOffset + _dataLength > _sourceBuffer.Length)
            {
                var dataPart1Length = (int) (_sourceBuffer.Length - _sourceReadOffset);
                Marshal.Copy(_sourceBuffer, (int) _sourceReadOffset, _destinationBuffer, dataPart1Length);
                Marshal.Copy(_sourceBuffer, 0, IntPtr.Add(_destinationBuffer, dataPart1Length), (int)(_dataLength - dataPart1Length));
            }
            else
            {
                Marshal.Copy(_sourceBuffer, (int)_sourceReadOffset, _destinationBuffer, (int)_dataLength);
            }
        }

        /// <summary>
        /// Mirror of the overload above: reads a ring held in unmanaged memory of _sourceBufferSize
        /// bytes into a managed array at _destinationOffset. When the span wraps it copies in two
        /// pieces, and the second piece restarts at the ring's base address.
        /// </summary>
        public static void CopyBufferData(IntPtr _sourceBuffer, uint _sourceBufferSize, uint _sourceReadOffset, byte[] _destinationBuffer, uint _destinationOffset, uint _dataLength)
        {
            if (_sourceReadOffset + _dataLength > _sourceBufferSize)
            {
                var dataPart1Length = (int) (_sourceBufferSize - _sourceReadOffset);
                Marshal.Copy(IntPtr.Add(_sourceBuffer, (int) _sourceReadOffset), _destinationBuffer, (int)_destinationOffset, dataPart1Length);
                Marshal.Copy(_sourceBuffer, _destinationBuffer, (int)_destinationOffset + dataPart1Length, (int)(_dataLength - dataPart1Length));
            }
            else
            {
                Marshal.Copy(IntPtr.Add(_sourceBuffer, (int)_sourceReadOffset), _destinationBuffer, (int)_destinationOffset, (int) _dataLength);
            }
        }

        public override void GetData(IntPtr _buffer, ref uint _size)
        {
            // The unsigned difference between the write position and the total read count gives
            // the bytes waiting; e.g. WriteOffset 10 and m_readOffset 4 give 6.
            var bufferedDataSize = WriteOffset - m_readOffset;

            if (bufferedDataSize == 0)
            {
                //Nothing to read, buffer empty
                AudioServiceLogger.Instance.LogWarningMessage("CircularBuffer: No data available.", ServiceLogComponentsMask.AudioService);
                _size = 0;
                return;
            }

            // Only reached when data is present: a null pointer or a zero size turns the call into
            // a query that reports the buffered size and consumes nothing.
            if (_buffer.Equals(IntPtr.Zero) || _size == 0)
            {
                // Get buffered data size query
                AudioServiceLogger.Instance.LogInfoMessage("CircularBuffer: Get available data request.", ServiceLogComponentsMask.AudioService);

                _size = bufferedDataSize;
                return;
            }

            AudioServiceLogger.Instance.LogVerboseMessage($"CircularBuffer: Available data {bufferedDataSize}, space in buffer {_size}.", ServiceLogComponentsMask.AudioService);

            // Never copies more than is buffered; with 6 bytes waiting and room for 100, 6 are
            // copied and _size returns 6.
            _size = Math.Min(_size, bufferedDataSize);

            CopyBufferData(m_buffer, ReadPtr, _buffer, _size);

            // Advanced after the copy, so the bytes count as consumed only once copying has
            // returned.
            m_readOffset += _size;
        }

        public override void Reset()
        {
            // Drops all unread data by making the write position equal to the read count, so the
            // next GetData sees an empty buffer.
            WriteOffset = m_readOffset;
        }

        protected override void WriteData(long _destinationIndex, IEnumerable<byte> _sourceData, int _sourceIndex, int _length)
        {
            try
            {
                // An out-of-range index or length makes Array.Copy throw; the exception is logged
                // and the write is skipped rather than passed to the caller.
                Array.Copy(_sourceData.ToArray(), _sourceIndex, m_buffer, _destinationIndex, _length);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"CircularBuffer.WriteData exception: {e}", System.Diagnostics.EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }
        }
    }
}
