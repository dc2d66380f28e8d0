using System;
using System.Runtime.InteropServices;

namespace MiteRia.Aca2
{
    /// <summary>
    /// One scene or event result of an ACA detector report, as it follows the report header.
    /// </summary>
    public struct AcaDetectorResult
    {
        public Guid DetectorGuid;                       ///< The scene or event detector
        public AcaState State;                          ///< Scene result state or event state
        public short Score;                             ///< Confidence of the result

        /// <summary>
        /// Reads a result from the start of the bytes, at the offsets of the marshalled layout.
        /// </summary>
        public AcaDetectorResult(byte[] _bytes)
        {
            if (_bytes.Length < Marshal.SizeOf<AcaDetectorResult>())
                throw new ArgumentOutOfRangeException("Unexpected number of elements in array.");

            var guidBytes = new byte[16];
            Array.Copy(_bytes, Marshal.OffsetOf<AcaDetectorResult>("DetectorGuid").ToInt32(), guidBytes, 0, guidBytes.Length);
            DetectorGuid = new Guid(guidBytes);
            State = (AcaState)_bytes[Marshal.OffsetOf<AcaDetectorResult>("State").ToInt32()];
            Score = BitConverter.ToInt16(_bytes, Marshal.OffsetOf<AcaDetectorResult>("Score").ToInt32());
        }

        public AcaDetectorResult DeepCopy()
        {
            return this;
        }

        public override string ToString()
        {
            return $"Detector: {DetectorGuid}, state: {State}, score: {Score}";
        }
    }
}
