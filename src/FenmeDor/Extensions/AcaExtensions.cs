/*
 * Reads the ACA structures out of native buffers and writes them back as byte arrays in the same
 * layout. Each layout is a header whose Size covers the whole structure, then fixed fields, then
 * variable parts: sound descriptors, user data or configuration blobs. The readers copy everything
 * out of a pointer the caller owns. ToIntPtr works the other way and leaves freeing the memory to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FenmeDor.DataTypes;

namespace FenmeDor.Extensions
{
    /// <summary>
    /// Converts the ACA types to and from their native layouts (see FenmeDor.DataTypes).
    /// </summary>
    public static class AcaExtensions
    {
        /// <summary>
        /// A Guid marshals to 16 bytes, and each configuration blob's type takes this much room
        /// before its size field.
        /// </summary>
        private static readonly int GuidSize = Marshal.SizeOf(typeof(Guid));

        public static AcaHeader ToAcaHeader(this IntPtr _buffer)
        {
            return (AcaHeader)Marshal.PtrToStructure(_buffer, typeof(AcaHeader));
        }

        public static AcaSoundList ToAcaSoundList(this IntPtr _buffer)
        {
            // The sound count is the 32-bit value right after the header. The descriptors start at
            // the list's fixed size and follow back to back, so the i-th one is at FixedSize + i *
            // descSize.
            var count = Marshal.ReadInt32(_buffer, Marshal.SizeOf(typeof(AcaHeader)));
            var descSize = Marshal.SizeOf(typeof(AcaSoundDesc));
            var sounds = Enumerable.Range(0, count)
                .Select(i => (AcaSoundDesc)Marshal.PtrToStructure(IntPtr.Add(_buffer, AcaSoundList.FixedSize + i * descSize), typeof(AcaSoundDesc)))
                .ToArray();
            return new AcaSoundList(sounds);
        }

        public static AcaDetection ToAcaDetection(this IntPtr _buffer)
        {
            var header = _buffer.ToAcaHeader();
            // User data is whatever the header's Size counts beyond the fixed part. A Size at or
            // below the fixed size gives an empty array instead of a negative length.
            var userData = new byte[Math.Max(0, (int)header.Size - AcaDetection.FixedSize)];
            Marshal.Copy(IntPtr.Add(_buffer, AcaDetection.FixedSize), userData, 0, userData.Length);
            return new AcaDetection
            {
                Header = header,
                AcousticSound = (Guid)Marshal.PtrToStructure(IntPtr.Add(_buffer, Marshal.SizeOf(typeof(AcaHeader))), typeof(Guid)),
                UserData = userData,
            };
        }

        public static AcaConfBlobList ToAcaConfBlobList(this IntPtr _buffer)
        {
            var offset = Marshal.SizeOf(typeof(AcaHeader));
            // After the header comes a 32-bit count, then for each blob a Guid, a 32-bit byte size
            // and that many bytes. An 8-byte blob moves the offset by 16 + 4 + 8 = 28.
            var count = (uint)Marshal.ReadInt32(_buffer, offset);
            offset += sizeof(UInt32);
            var blobs = new List<AcaConfBlob>();
            for (uint i = 0; i < count; i++)
            {
                var blob = new AcaConfBlob { BlobType = (Guid)Marshal.PtrToStructure(IntPtr.Add(_buffer, offset), typeof(Guid)) };
                var size = Marshal.ReadInt32(_buffer, offset + GuidSize);
                blob.ConfBlob = new byte[size];
                Marshal.Copy(IntPtr.Add(_buffer, offset + GuidSize + sizeof(UInt32)), blob.ConfBlob, 0, size);
                offset += GuidSize + sizeof(UInt32) + size;
                blobs.Add(blob);
            }
            return new AcaConfBlobList { BlobsCount = count, ConfBlobs = blobs.ToArray() };
        }

        public static byte[] ToByteArray(this AcaHeader _header)
        {
            // Only the header's Size is written, in the machine's byte order.
            return BitConverter.GetBytes(_header.Size);
        }

        public static byte[] ToByteArray(this AcaSoundList _soundList)
        {
            var sounds = _soundList.SoundsList ?? new AcaSoundDesc[0];
            var descSize = Marshal.SizeOf(typeof(AcaSoundDesc));
            var data = new byte[AcaSoundList.FixedSize + sounds.Length * descSize];
            // One scratch native descriptor is reused for every element and freed in finally, even
            // when marshalling throws.
            var desc = Marshal.AllocCoTaskMem(descSize);
            try
            {
                BitConverter.GetBytes(_soundList.Header.Size).CopyTo(data, 0);
                // The count goes right after the header, where ToAcaSoundList reads it.
                BitConverter.GetBytes((uint)sounds.Length).CopyTo(data, Marshal.SizeOf(typeof(AcaHeader)));
                for (int i = 0; i < sounds.Length; i++)
                {
                    Marshal.StructureToPtr(sounds[i], desc, false);
                    Marshal.Copy(desc, data, AcaSoundList.FixedSize + i * descSize, descSize);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(desc);
            }
            return data;
        }

        public static byte[] ToByteArray(this AcaDetection _detection)
        {
            // The result is the header's Size bytes, then the 16 bytes of the sound Guid, then the
            // user data; null user data adds nothing.
            return _detection.Header.ToByteArray()
                .Concat(_detection.AcousticSound.ToByteArray())
                .Concat(_detection.UserData ?? new byte[0])
                .ToArray();
        }

        /// <summary>
        /// Copies the bytes into native memory the caller frees with Marshal.FreeCoTaskMem.
        /// </summary>
        public static IntPtr ToIntPtr(this byte[] _data)
        {
            var buffer = Marshal.AllocCoTaskMem(_data.Length);
            Marshal.Copy(_data, 0, buffer, _data.Length);
            return buffer;
        }
    }
}
