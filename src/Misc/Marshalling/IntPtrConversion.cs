/*
 * Copies native memory into managed objects, either a raw byte range into a new byte array or a
 * run of consecutive native structures into a list. Both methods reject empty input by throwing
 * ArgumentException.
 */
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MiteRia.Misc.Marshalling
{
    public class IntPtrConversion
    {
        public static byte[] IntPtrToByteArray(IntPtr _sourceData, ulong _sourceDataSize)
        {
            if (_sourceDataSize == 0)
            {
                throw new ArgumentException("Source data should not be empty.");
            }

            var destinationBuffer = new byte[_sourceDataSize];
            var startIndex = 0; // offset in the destination array

            // Marshal.Copy takes an int count, so the size is narrowed here.
            Marshal.Copy(_sourceData, destinationBuffer, startIndex, (int)_sourceDataSize);

            return destinationBuffer;
        }

        public static List<T> PtrToListOfStructures<T>(IntPtr _pointerToArray, uint _itemsCount)
        {
            if (_pointerToArray == IntPtr.Zero)
            {
                throw new ArgumentException("Pointer cannot be IntPtr.Zero.");
            }

            if (_itemsCount == 0)
            {
                throw new ArgumentException("Items count cannot be 0.");
            }

            IntPtr currentItemPtr = _pointerToArray;
            List<T> returnedList = new List<T>((int)_itemsCount);

            for (int itemIndex = 0; itemIndex < _itemsCount; itemIndex++)
            {
                T currentVoiceProfile = Marshal.PtrToStructure<T>(currentItemPtr);
                returnedList.Add(currentVoiceProfile);

                // Advances by the marshalled size of the item just read, so the structures must
                // lie back to back; for example, three 24-byte items are read at offsets 0, 24 and
                // 48.
                currentItemPtr += Marshal.SizeOf(currentVoiceProfile);
            }

            return returnedList;
        }
    }
}
