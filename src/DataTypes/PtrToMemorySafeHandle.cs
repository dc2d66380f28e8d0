using System;
using System.Runtime.InteropServices;

namespace MiteRia.DataTypes
{
    /// <summary>
    /// Pins a managed object (an array of blittable items) for the handle's life, so native code
    /// can read and write it in place at the handle's address.
    /// </summary>
    public class PtrToMemorySafeHandle<T> : SafeHandle where T : class
    {
        private GCHandle m_pinned;

        public PtrToMemorySafeHandle(T _memory) : base(IntPtr.Zero, true)
        {
            m_pinned = GCHandle.Alloc(_memory, GCHandleType.Pinned);
            SetHandle(m_pinned.AddrOfPinnedObject());
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            m_pinned.Free();
            return true;
        }
    }
}
