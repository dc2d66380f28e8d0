namespace MiteRia.DataTypes
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// An audio endpoint as the WoV driver reports it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct EndpointDeviceData
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DeviceId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string FriendlyName;

        [MarshalAs(UnmanagedType.I1)]
        public bool IsArrayType;

        [MarshalAs(UnmanagedType.I1)]
        public bool IsIntegratedArray;

        [MarshalAs(UnmanagedType.I1)]
        public bool IsLpCapable;
    }

    /// <summary>
    /// State and format of the WoV endpoint, filled by IControl.GetKsStatus.
    /// </summary>
    public class KsStatus
    {
        public bool AreNotificationsEnabled;
        public bool IsPreprocessingEnabled;
        public uint ChannelsCount;
        public uint RefChannelsCount;
        public uint MicArrayLength;
        public ushort BitDepth;
        public ushort ContainerSize;
        public EndpointDeviceData DeviceInfo;
    }

    /// <summary>
    /// What the last WoV stream was created with.
    /// </summary>
    public class WovStartupConfiguration
    {
        public uint Pid { get; set; }
        public uint MicChannelsCount { get; set; }
        public uint RefChannelsCount { get; set; }
        public eIntcSpeechMode SpeechMode { get; set; }
        public bool Preprocessed { get; set; }
        public uint MicArrayLength { get; set; }
    }

    /// <summary>
    /// KSAUDIO_MIC_ARRAY_GEOMETRY with room for 8 microphones, as the driver and the client API
    /// exchange it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER
    {
        public ushort usVersion;
        public ushort usMicArrayType;
        public short wVerticalAngleBegin;
        public short wVerticalAngleEnd;
        public short wHorizontalAngleBegin;
        public short wHorizontalAngleEnd;
        public ushort usFrequencyBandLo;
        public ushort usFrequencyBandHi;
        public ushort usNumberOfMicrophones;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public KSAUDIO_MICROPHONE_COORDINATES[] KsMicCoord;
    }

    /// <summary>
    /// Settings of the high-power audio listener the driver gets before an HPAL stream starts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HpalConfiguration
    {
        public uint OnsetBufferSize;
        public int LoopbackAlignmentOffset;
        public byte DebugDumpConfiguration;
    }
}
