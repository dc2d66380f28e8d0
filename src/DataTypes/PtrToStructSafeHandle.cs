using System;
using System.Runtime.InteropServices;

namespace MiteRia.DataTypes
{
    /// <summary>
    /// Unmanaged copy of a structure, freed when the handle is released; native calls get its address.
    /// </summary>
    public class PtrToStructSafeHandle<T> : SafeHandle
    {
        public PtrToStructSafeHandle(T _structure) : base(IntPtr.Zero, true)
        {
            SetHandle(Marshal.AllocHGlobal(Marshal.SizeOf<T>()));
            Marshal.StructureToPtr(_structure, handle, false);
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        /// <summary>
        /// Reads the structure back, with what native code wrote into it.
        /// </summary>
        public T GetStructure() => Marshal.PtrToStructure<T>(handle);

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
