using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace MiteRia.Aca2
{
    /// <summary>
    /// This struct defines the ACA detector reports returned from last call of CALRINO_ACA2_GetNotificationAsync() if the return is success (CALRINO_ACA2_STATUS_SUCCESS)
    /// </summary>
    public struct AcaDetectorReportsHeader
    {
        public byte Privacy;                            ///< If there is privacy issue
        public byte AcaResultCount;                     ///< Detected ACA count in last notification notification
        public byte Detected;                           ///< Indicate detection status of last notification, only AcaResultCount>0 and Detected>0 means there is something detected
        public uint Timestamp;                          ///< The detection Timestamp

        /// <summary>
        /// Initializes a new instance of the <see cref="AcaDetectorReportsHeader"/> struct.
        /// </summary>
        /// <param name="_bytes">The bytes.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Unexpected number of elements in array.</exception>
        public AcaDetectorReportsHeader(byte[] _bytes)
        {
            // Under the default sequential layout this is 8 bytes: three single bytes, one padding
            // byte, then the 4-byte Timestamp at offset 4.
            int minLength = Marshal.SizeOf<AcaDetectorReportsHeader>();
            // A null array throws NullReferenceException here rather than the range exception.
            if (_bytes.Length < minLength)
                throw new ArgumentOutOfRangeException("Unexpected number of elements in array.");

            // Offsets come from the marshalled layout, so the parser follows the struct if fields
            // are added or reordered.
            Privacy = _bytes[Marshal.OffsetOf<AcaDetectorReportsHeader>("Privacy").ToInt32()];
            AcaResultCount = _bytes[Marshal.OffsetOf<AcaDetectorReportsHeader>("AcaResultCount").ToInt32()];
            Detected = _bytes[Marshal.OffsetOf<AcaDetectorReportsHeader>("Detected").ToInt32()];
            // BitConverter reads in machine byte order, which is little-endian on x86/x64 PCs.
            Timestamp = BitConverter.ToUInt32(_bytes, Marshal.OffsetOf<AcaDetectorReportsHeader>("Timestamp").ToInt32());
        }

        /// <summary>
        /// Converts to bytearray.
        /// </summary>
        /// <returns></returns>
        public byte[] ToByteArray()
        {
            // The explicit 0 fills the padding byte at offset 3, so Timestamp lands at offset 4.
            // This makes the output 8 bytes and round-trips through the byte[] constructor.
            List<byte> ls = new List<byte>() { Privacy, AcaResultCount, Detected, 0 };
            // Uses the same machine byte order as the parser.
            var timestampBytes = BitConverter.GetBytes(Timestamp);

            ls.AddRange(timestampBytes);
            return ls.ToArray();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"Privacy flag: ");
            sb.Append(Privacy);
            sb.Append($", Aca Result Count: ");
            sb.Append(AcaResultCount);
            sb.Append($", Detected: ");
            sb.Append(Detected);
            sb.Append($", Timestamp: ");
            sb.Append(Timestamp);

            return sb.ToString();
        }
    }
}
