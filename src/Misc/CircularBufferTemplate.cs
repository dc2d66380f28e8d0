using System;
using System.Collections.Generic;
using System.Linq;

namespace MiteRia.Misc
{
    /// <summary>
    /// A ring buffer a streaming client writes audio into and a reader takes it from.
    /// </summary>
    public interface ICircularBuffer<T>
    {
        void GetData(IntPtr _buffer, ref uint _size);
        bool WriteData(IEnumerable<T> _data);
        void Reset();
    }

    /// <summary>
    /// Writing common to the ring buffers: data goes in at the write position and wraps around the
    /// end of the buffer; the derived buffer stores it and keeps the offsets.
    /// </summary>
    public abstract class CircularBufferTemplate<T> : ICircularBuffer<T>
    {
        protected readonly uint m_bufferSize;

        protected CircularBufferTemplate(uint _bufferSize)
        {
            m_bufferSize = _bufferSize;
        }

        protected abstract uint ReadPtr { get; }

        protected abstract uint WriteOffset { get; set; }

        public abstract void GetData(IntPtr _buffer, ref uint _size);

        public abstract void Reset();

        protected abstract void WriteData(long _destinationIndex, IEnumerable<T> _sourceData, int _sourceIndex, int _length);

        public virtual bool WriteData(IEnumerable<T> _data)
        {
            T[] data = _data.ToArray();
            if (data.Length > m_bufferSize)
            {
                // Only the newest bufferful is kept.
                data = data.Skip(data.Length - (int)m_bufferSize).ToArray();
            }

            long position = WriteOffset % m_bufferSize;
            int firstPart = (int)Math.Min(data.Length, m_bufferSize - position);
            WriteData(position, data, 0, firstPart);
            if (firstPart < data.Length)
            {
                WriteData(0, data, firstPart, data.Length - firstPart);
            }

            WriteOffset += (uint)data.Length;
            return true;
        }
    }
}
