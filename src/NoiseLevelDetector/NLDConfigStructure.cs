namespace MiteRia.NoiseLevelDetector
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The NLD configure parameter: a signature, the size of the blob and the blob.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NLDConfigStructure
    {
        public UInt32 signature;
        public UInt32 configSize;
        public NLDConfigBlobStructure configBlob;

        /// <summary>
        /// The marshalled bytes, as sent to the module.
        /// </summary>
        public byte[] ToByteArray()
        {
            int size = Marshal.SizeOf(typeof(NLDConfigStructure));
            var bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(this, buffer, false);
                Marshal.Copy(buffer, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return bytes;
        }
    }
}
