namespace MiteRia.DataTypes.Preprocessing
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Status the speech pre-processing library returns from each call.
    /// </summary>
    public enum IntelSstPpErrorCodes
    {
        INTEL_SST_SUCCESS = 0,
        INTEL_SST_FAILURE = 1,
        INTEL_SST_INVALID_PARAMETER = 2,
        INTEL_SST_OPERATION_NOT_SUPPORTED = 3
    }

    /// <summary>
    /// Generation of a pre-processing configuration blob, read from its header.
    /// </summary>
    public enum IntelSstPpConfigFormat : uint
    {
        Undefined = 0,
        Gen20 = 2,
        Gen30 = 3
    }

    /// <summary>
    /// Header at the start of a pre-processing configuration blob.
    /// </summary>
    public class IntelSSTPreprocBlobHeader
    {
        public IntelSSTPreprocBlobHeader(byte[] _blob)
        {
            formatVersion = _blob != null && _blob.Length >= sizeof(uint)
                ? (IntelSstPpConfigFormat)BitConverter.ToUInt32(_blob, 0)
                : IntelSstPpConfigFormat.Undefined;
        }

        public IntelSstPpConfigFormat formatVersion;
    }

    /// <summary>
    /// Basic configuration the pre-processing library is sized and initialized with.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IntelSstBasicConfiguration
    {
        public int InputChannelsCount;
        public CalrinoAudioTypes.WaveFormatEx MultiplexedFormat;
        public CalrinoAudioTypes.WaveFormatEx OutputFormat;
        public int ProcessingChunkIn10ms;
        public IntPtr MicArrayGeometry;
    }

    /// <summary>
    /// Managed form of <see cref="IntelSstBasicConfiguration"/>; Get gives the native struct (the
    /// geometry pointer stays valid while this object lives).
    /// </summary>
    public class IntelSstBasicConfigurationWrapper
    {
        private PtrToStructSafeHandle<KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER> m_geometry;

        public int InputChannelsCount { get; set; }
        public CalrinoAudioTypes.WaveFormatEx? MultiplexedFormat { get; set; }
        public CalrinoAudioTypes.WaveFormatEx? OutputFormat { get; set; }
        public int ProcessingChunkIn10ms { get; set; }
        public KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER? MicArrayGeometry { get; set; }

        public IntelSstBasicConfiguration Get()
        {
            if (MicArrayGeometry != null && m_geometry == null)
            {
                m_geometry = new PtrToStructSafeHandle<KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER>(MicArrayGeometry.Value);
            }

            return new IntelSstBasicConfiguration
            {
                InputChannelsCount = InputChannelsCount,
                MultiplexedFormat = MultiplexedFormat ?? default(CalrinoAudioTypes.WaveFormatEx),
                OutputFormat = OutputFormat ?? default(CalrinoAudioTypes.WaveFormatEx),
                ProcessingChunkIn10ms = ProcessingChunkIn10ms,
                MicArrayGeometry = m_geometry?.DangerousGetHandle() ?? IntPtr.Zero
            };
        }
    }

    /// <summary>
    /// One chunk of multiplexed (microphones plus reference) input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IntelSstInput
    {
        public IntPtr MultiplexedData;
    }

    /// <summary>
    /// Input of a burst call: the buffered audio with the key phrase position in it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IntelSstBurstInput
    {
        public IntelSstInput InputData;
        public int KeyPhraseBeginIn10ms;
        public int KeyPhraseEndIn10ms;
        public int BurstSizeIn10ms;
    }

    /// <summary>
    /// Logger the pre-processing library may call back; no callback set means it does not log.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ICLogger
    {
        public IntPtr Context;
        public IntPtr Log;
    }
}
