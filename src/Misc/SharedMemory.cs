/*
 * Writing side of a ring buffer held in an existing named memory-mapped region. The view holds a
 * 32-bit head offset at byte 0, a 32-bit tail at byte 4 and the data area from byte 8, so the view
 * is the ring size plus 8 bytes. The protected WriteData shifts each index past the header, and
 * each set of WriteOffset publishes the wrapped head. The tail is only read, fresh on each ReadPtr
 * access. If the region cannot be opened, WriteData and Reset log an error and do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using MiteRia.Logger;

namespace MiteRia.Misc
{
    public class SharedMemory<T> : CircularBufferTemplate<T> where T : struct
    {
        public const uint HeadIndex = 0;
        public const uint TailIndex = 4;
        public const uint BufferStartOffset = 8;

        private readonly string m_sharedMemoryName;
        private readonly uint m_sharedMemorySizeEx;

        private MemoryMappedFile m_sharedMemory;
        private MemoryMappedViewAccessor m_memoryAccessor;

        private bool m_isInitialized;
        private uint m_writeOffset;

        public SharedMemory(string _sharedMemoryName, uint _sharedMemorySize) : base(_sharedMemorySize)
        {
            m_sharedMemoryName = _sharedMemoryName;
            // Ring size plus the 8-byte header; e.g. a 4096-byte ring maps 4104 bytes.
            m_sharedMemorySizeEx = _sharedMemorySize + BufferStartOffset;
            m_isInitialized = false;

            try
            {
                // Opens a region that must already exist; a missing name or denied access throws
                // and leaves m_isInitialized false.
                m_sharedMemory =
                    MemoryMappedFile.OpenExisting(m_sharedMemoryName, MemoryMappedFileRights.ReadWrite);
                m_memoryAccessor = m_sharedMemory.CreateViewAccessor(0, m_sharedMemorySizeEx);


                AudioServiceLogger.Instance.LogVerboseMessage(
                    "Shared memory: " + m_sharedMemoryName + " successfully opened.",
                    ServiceLogComponentsMask.AudioService);

                m_isInitialized = true;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage(
                    $"Failed to open shared memory: {m_sharedMemoryName}.\n{e}", System.Diagnostics.EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
            }
        }

        /// <summary>
        /// Reading back from the region is not done here; _size is returned unchanged.
        /// </summary>
        public override void GetData(IntPtr _buffer, ref uint _size)
        {
            /* Not supported */
        }

        protected override void WriteData(long _destinationIndex, IEnumerable<T> _sourceArray, int _sourceIndex, int _length)
        {
            if (m_isInitialized)
                m_memoryAccessor.WriteArray(_destinationIndex + BufferStartOffset, _sourceArray.ToArray(), _sourceIndex, _length);
            else
                AudioServiceLogger.Instance.LogMessage("Shared memory is not initialized.", System.Diagnostics.EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
        }

        protected override uint WriteOffset
        {
            get => m_writeOffset;
            set
            {
                // The setter wraps the value into the ring and writes it to the head slot, so the
                // other side sees each update. It uses the accessor without checking
                // initialization, which is why the public methods check m_isInitialized first.
                m_writeOffset = value % m_bufferSize;
                m_memoryAccessor.Write(HeadIndex, m_writeOffset);
            }
        }

        public override bool WriteData(IEnumerable<T> _data)
        {
            if (!m_isInitialized)
            {
                AudioServiceLogger.Instance.LogMessage("Shared memory is not initialized.", System.Diagnostics.EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                return false;
            }

            return base.WriteData(_data);
        }

        public override void Reset()
        {
            if (!m_isInitialized)
            {
                AudioServiceLogger.Instance.LogMessage("Shared memory is not initialized.", System.Diagnostics.EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                return;
            }

            // Drops pending data by moving the head onto the current tail.
            WriteOffset = ReadPtr;
        }

        /// <summary>
        /// Returns 0 when the region was never opened.
        /// </summary>
        protected override uint ReadPtr => m_memoryAccessor != null ? m_memoryAccessor.ReadUInt32(TailIndex) : 0;
    }
}
