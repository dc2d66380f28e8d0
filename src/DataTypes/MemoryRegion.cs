using System;
using System.Runtime.InteropServices;

namespace MiteRia.DataTypes
{
    /// <summary>
    /// A native buffer: its address and size in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryRegion
    {
        public IntPtr Data;
        public uint Size;
    }

    /// <summary>
    /// A MemoryRegion over managed bytes, pinned until disposed, or over a region someone else owns.
    /// </summary>
    public class ManagedMemoryRegion : IDisposable
    {
        private GCHandle m_handle;

        public ManagedMemoryRegion(byte[] _data)
        {
            Bytes = _data ?? new byte[0];
            m_handle = GCHandle.Alloc(Bytes, GCHandleType.Pinned);
            Memory = new MemoryRegion { Data = m_handle.AddrOfPinnedObject(), Size = (uint)Bytes.Length };
        }

        public ManagedMemoryRegion(MemoryRegion _memory)
        {
            Memory = _memory;
        }

        public MemoryRegion Memory;

        /// <summary>
        /// The pinned managed bytes, or null for a region that wraps foreign memory.
        /// </summary>
        public byte[] Bytes { get; }

        public bool IsValid() => Memory.Data != IntPtr.Zero;

        public byte[] GetDataArray()
        {
            var result = new byte[Memory.Size];
            if (IsValid())
            {
                Marshal.Copy(Memory.Data, result, 0, result.Length);
            }
            return result;
        }

        public void Dispose()
        {
            if (m_handle.IsAllocated)
            {
                m_handle.Free();
            }
        }
    }
}
