namespace MiteRia.NoiseLevelDetector
{
    using System;
    using System.Runtime.InteropServices;
    using static MiteRia.DataTypes.KsProperty.KsCalrinoAudioProcessing;

    /// <summary>
    /// Start of every NLD event payload; the reserved bytes are zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Calrino_NLD_Event_Notification_Payload_Header
    {
        public UInt64 timestamp_us;
        public UInt32 sequenceNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
        public byte[] reserved;
    }

    /// <summary>
    /// Result of the older payload (116 bytes with its header): level and crossed threshold only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Calrino_NLD_Result
    {
        public UInt16 currentNoiseLevel_mBA;
        public UInt16 detectedNoiseThresholdIdx;
    }

    /// <summary>
    /// Version of the result layout; 0 marks a converted older payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NoiseLevelDetectorOutputVersion
    {
        public UInt32 version;

        public NoiseLevelDetectorOutputVersion(int _version)
        {
            version = (UInt32)_version;
        }
    }

    /// <summary>
    /// Result of the newer payload: adds the version and the notification kind.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Calrino_NLD_Result2
    {
        public NoiseLevelDetectorOutputVersion version;
        public NLDNotificationMask notificationMask;
        public UInt16 currentNoiseLevel_mBA;
        public UInt16 crossedNoiseThreshold_mBA;
    }

    /// <summary>
    /// NLD event notification payload (newer layout): header and result.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Calrino_NLD_Event_Notification_Payload2
    {
        public Calrino_NLD_Event_Notification_Payload_Header payloadHeader;
        public Calrino_NLD_Result2 nldResult;

        public override string ToString() =>
            $"level {nldResult.currentNoiseLevel_mBA} mBA, crossed {nldResult.crossedNoiseThreshold_mBA} mBA, {nldResult.notificationMask}, version {nldResult.version.version}";
    }

    /// <summary>
    /// The whole newer payload property as the driver returns it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Calrino_NLD_Event_Notification
    {
        public IapModuleEventPayloadHeader Header;
        public Calrino_NLD_Event_Notification_Payload2 NldPayload;

        public override string ToString() => NldPayload.ToString();
    }
}
