/*
 * Holds a raw input buffer pointer with its size, the data length in it, a key phrase range and a
 * start offset, stored as given without checks.
 */
using System;

namespace MiteRia.DataTypes.StreamingSession
{
    public struct PpProcessInputData
    {
        public PpProcessInputData(IntPtr _inputBufferPtr, UInt32 _inputBufferSize, UInt32 _inputBufferLength,
             UInt32 _keyPhraseBegin,
             UInt32 _keyPhraseEnd, UInt32 _startPositionInBuffer)
        {
           
            InputBufferPtr = _inputBufferPtr;
            InputBufferSize = _inputBufferSize;
            // The constructor's buffer length argument is stored as the data length.
            InputDataLength = _inputBufferLength;
            KeyPhraseBegin = _keyPhraseBegin;
            KeyPhraseEnd = _keyPhraseEnd;
            StartPositionInBuffer = _startPositionInBuffer;
        }

        /// <summary>
        /// Copying this struct copies only the address, so every copy points at the same memory.
        /// </summary>
        public IntPtr InputBufferPtr { get; set; }

        public UInt32 InputBufferSize { get; set; }

        public UInt32 InputDataLength { get; set; }

        public UInt32 KeyPhraseBegin { get; set; }

        public UInt32 KeyPhraseEnd { get; set; }

        public UInt32 StartPositionInBuffer { get; set; }
    }
}
