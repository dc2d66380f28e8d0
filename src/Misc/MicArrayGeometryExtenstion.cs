/*
 * Turns an in-memory microphone array geometry into two other forms: a flat byte buffer, and a
 * wrapper whose coordinate array always has eight slots. Both read the same header fields and then
 * walk the per-microphone coordinates, bounded by the geometry's own microphone count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MiteRia.DataTypes;
using MiteRia.Proxy;

namespace MiteRia.Misc
{
    public static class MicArrayGeometryExtenstion
    {
        /// <summary>
        /// Bytes are produced in a fixed order, header first and then one record per microphone,
        /// with BitConverter using the host machine's byte order.
        /// </summary>
        public static byte[] ToByteArray(this INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _geometry)
        {
            List<byte> _temp = new List<byte>();
            // The header order is version, array type, vertical begin/end, horizontal begin/end,
            // band low/high, then the count, which readers need in order to parse the records that
            // follow.
            _temp.AddRange(BitConverter.GetBytes(_geometry.usVersion));
            _temp.AddRange(BitConverter.GetBytes(_geometry.usMicArrayType));
            _temp.AddRange(BitConverter.GetBytes(_geometry.wVerticalAngleBegin));
            _temp.AddRange(BitConverter.GetBytes(_geometry.wVerticalAngleEnd));
            _temp.AddRange(BitConverter.GetBytes(_geometry.wHorizontalAngleBegin));
            _temp.AddRange(BitConverter.GetBytes(_geometry.wHorizontalAngleEnd));
            _temp.AddRange(BitConverter.GetBytes(_geometry.usFrequencyBandLo));
            _temp.AddRange(BitConverter.GetBytes(_geometry.usFrequencyBandHi));
            _temp.AddRange(BitConverter.GetBytes(_geometry.usNumberOfMicrophones));
            // KsMicCoord must hold at least usNumberOfMicrophones entries, or indexing throws; a
            // count of zero yields only the header bytes.
            for (int i = 0; i < (int)_geometry.usNumberOfMicrophones; i++)
            {
                // Each record is written as type, X, Y, Z, vertical angle, horizontal angle, which
                // differs from the header's vertical-then-horizontal pairing.
                _temp.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].usType));
                _temp.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wXCoord));
                _temp.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wYCoord));
                _temp.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wZCoord));
                _temp.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wVerticalAngle));
                _temp.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wHorizontalAngle));
            }
            return _temp.ToArray();
        }

        public static KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER ToFixedSizeArrayWrapper(this INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _geometry)
        {
            KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _temp = new KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER();
            // The array is always eight slots long, and slots past the copied microphones keep
            // their default values.
            _temp.KsMicCoord = new KSAUDIO_MICROPHONE_COORDINATES[8];
            _temp.usMicArrayType = _geometry.usMicArrayType;
            _temp.usVersion = _geometry.usVersion;
            // The count is copied unchanged, so with 10 microphones this stays 10 while only 8
            // coordinates are stored.
            _temp.usNumberOfMicrophones = _geometry.usNumberOfMicrophones;
            _temp.usFrequencyBandLo = _geometry.usFrequencyBandLo;
            _temp.usFrequencyBandHi = _geometry.usFrequencyBandHi;
            _temp.wHorizontalAngleBegin = _geometry.wHorizontalAngleBegin;
            _temp.wHorizontalAngleEnd = _geometry.wHorizontalAngleEnd;
            _temp.wVerticalAngleBegin = _geometry.wVerticalAngleBegin;
            _temp.wVerticalAngleEnd = _geometry.wVerticalAngleEnd;
            // Clamping to eight keeps the copy within the fixed array, so a count of 10 copies
            // indices 0 through 7.
            for (int i = 0; i < Math.Min((ushort)8, _geometry.usNumberOfMicrophones); i++)
            {
                _temp.KsMicCoord[i].usType = _geometry.KsMicCoord[i].usType;
                _temp.KsMicCoord[i].wHorizontalAngle = _geometry.KsMicCoord[i].wHorizontalAngle;
                _temp.KsMicCoord[i].wVerticalAngle = _geometry.KsMicCoord[i].wVerticalAngle;
                _temp.KsMicCoord[i].wXCoord = _geometry.KsMicCoord[i].wXCoord;
                _temp.KsMicCoord[i].wYCoord = _geometry.KsMicCoord[i].wYCoord;
                _temp.KsMicCoord[i].wZCoord = _geometry.KsMicCoord[i].wZCoord;
            }
            return _temp;

        }
    }
}
