namespace MiteRia.DataTypes
{
    using MiteRia.Misc;

    /// <summary>
    /// KSMICARRAY_MICARRAYTYPE: how the microphones of an array are laid out.
    /// </summary>
    public enum MicArrayType : ushort
    {
        Linear = 0,
        Planar = 1,
        ThreeDimensional = 2
    }

    /// <summary>
    /// The microphone array geometry as the detection verification library's pre-processing
    /// configuration carries it, in front of the configuration file.
    /// </summary>
    public class DvMicArrayGeometry
    {
        public INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY Geometry;

        public byte[] ToByteArray()
        {
            return Geometry.ToByteArray();
        }
    }
}
