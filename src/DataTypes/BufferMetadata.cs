/*
 * Holds a pointer, 32-bit positions and sizes, and a 64-bit write position together as a value
 * type.
 */
using System;

namespace MiteRia.DataTypes
{
    public struct BufferMetadata
    {
        public UInt32 StartPositionInBuffer;
        public UInt32 InputDataLength;
        public UInt32 KeyPhraseBegin;
        public UInt32 KeyPhraseEnd;
        public UInt32 BufferSize;
        /// <summary>
        /// Copying this struct copies only the address, not the memory it points to.
        /// </summary>
        public IntPtr BufferPtr;
        public UInt64 CurrentWritePosition;
    };
}
