/*
 * Converts a microphone array geometry structure in two ways. ToByteArray serializes the header
 * fields and then each declared microphone's coordinates into a flat byte list.
 * ToFixedSizeArrayWrapper copies the same data into a wrapper whose coordinate array always has
 * eight slots. Both take the microphone count from usNumberOfMicrophones, and only the wrapper
 * caps it.
 */
using System;
using System.Collections.Generic;
using MiteRia.DataTypes;
using MiteRia.Proxy;

namespace MiteRia.Misc
{
    public static class MicArrayGeometryExtension
    {
        private const int MaxMicrophoneElements = 8;

        public static byte[] ToByteArray(this INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _geometry)
        {
            var bytes = new List<byte>();

            // Header fields go out in this fixed order, each in BitConverter's machine byte order
            // with a width set by its field type; a consumer must parse them in the same order.
            bytes.AddRange(BitConverter.GetBytes(_geometry.usVersion));
            bytes.AddRange(BitConverter.GetBytes(_geometry.usMicArrayType));
            bytes.AddRange(BitConverter.GetBytes(_geometry.wVerticalAngleBegin));
            bytes.AddRange(BitConverter.GetBytes(_geometry.wVerticalAngleEnd));
            bytes.AddRange(BitConverter.GetBytes(_geometry.wHorizontalAngleBegin));
            bytes.AddRange(BitConverter.GetBytes(_geometry.wHorizontalAngleEnd));
            bytes.AddRange(BitConverter.GetBytes(_geometry.usFrequencyBandLo));
            bytes.AddRange(BitConverter.GetBytes(_geometry.usFrequencyBandHi));
            bytes.AddRange(BitConverter.GetBytes(_geometry.usNumberOfMicrophones));


            // Loops over the declared count with no cap, so KsMicCoord must hold at least
            // usNumberOfMicrophones entries. Each microphone adds its type, X, Y, Z, vertical
            // angle and horizontal angle in that order.
            for (int i = 0; i < _geometry.usNumberOfMicrophones; i++)
            {
                bytes.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].usType));
                bytes.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wXCoord));
                bytes.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wYCoord));
                bytes.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wZCoord));
                bytes.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wVerticalAngle));
                bytes.AddRange(BitConverter.GetBytes(_geometry.KsMicCoord[i].wHorizontalAngle));
            }

            return bytes.ToArray();
        }

        public static KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER ToFixedSizeArrayWrapper(
            this INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _geometry)
        {
            var wrapper = new KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER();
            // Always eight slots whatever the count, so the wrapper has a fixed size; unused slots
            // keep their default values.
            wrapper.KsMicCoord = new KSAUDIO_MICROPHONE_COORDINATES[MaxMicrophoneElements];

            wrapper.usMicArrayType = _geometry.usMicArrayType;
            wrapper.usVersion = _geometry.usVersion;
            // The count is copied unchanged, so it can exceed the number of coordinate sets
            // actually filled below.
            wrapper.usNumberOfMicrophones = _geometry.usNumberOfMicrophones;
            wrapper.usFrequencyBandLo = _geometry.usFrequencyBandLo;
            wrapper.usFrequencyBandHi = _geometry.usFrequencyBandHi;
            wrapper.wHorizontalAngleBegin = _geometry.wHorizontalAngleBegin;
            wrapper.wHorizontalAngleEnd = _geometry.wHorizontalAngleEnd;
            wrapper.wVerticalAngleBegin = _geometry.wVerticalAngleBegin;
            wrapper.wVerticalAngleEnd = _geometry.wVerticalAngleEnd;

            // Example: 10 microphones copy 8 coordinate sets while usNumberOfMicrophones still
            // reads 10; 3 microphones fill slots 0..2.
            var elements = Math.Min(MaxMicrophoneElements, (int)_geometry.usNumberOfMicrophones);

            for (int i = 0; i < elements; i++)
            {
                wrapper.KsMicCoord[i].usType = _geometry.KsMicCoord[i].usType;
                wrapper.KsMicCoord[i].wHorizontalAngle = _geometry.KsMicCoord[i].wHorizontalAngle;
                wrapper.KsMicCoord[i].wVerticalAngle = _geometry.KsMicCoord[i].wVerticalAngle;
                wrapper.KsMicCoord[i].wXCoord = _geometry.KsMicCoord[i].wXCoord;
                wrapper.KsMicCoord[i].wYCoord = _geometry.KsMicCoord[i].wYCoord;
                wrapper.KsMicCoord[i].wZCoord = _geometry.KsMicCoord[i].wZCoord;
            }

            return wrapper;
        }
    }
}
