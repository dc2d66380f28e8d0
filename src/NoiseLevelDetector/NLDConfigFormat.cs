namespace MiteRia.NoiseLevelDetector
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Constant value for NLD configuration
    /// </summary>
    public static class NLDConstants
    {
        /// <summary>
        /// Sets the fixed array size of the marshaled threshold and result arrays. Changing it
        /// changes the layout of the native blobs.
        /// </summary>
        public const int MaxThresholdsCount = 10;

    }      

    /// <summary>
    /// NLD Configuration Blob of Structure Type
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NLDConfigBlobStructure
    {
        /// <summary>
        /// The notification mask
        /// </summary>
        public NLDNotificationMask notificationMask;

        /// <summary>
        /// The threshold minimum interval
        /// </summary>
        public UInt16 thresholdMinInterval;

        /// <summary>
        /// The interval
        /// </summary>
        public UInt32 interval;

        /// <summary>
        /// The thresholds count
        /// </summary>
        public UInt16 thresholdsCount;

        /// <summary>
        /// The thresholds
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NLDConstants.MaxThresholdsCount)]
        public NoiseLevelDetectorThreshold[] thresholds;

        /// <summary>
        /// The measure period in milliseconds
        /// </summary>
        public UInt16 measurePeriod_ms;
    }

    /// <summary>
    /// Noise Level Detector Notification Masks
    /// </summary>
    [Flags]
    public enum NLDNotificationMask : UInt16
    {
        /// <summary>
        /// No notifications are requested.
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// Each flag is a separate bit, so a mask of 0x0003 asks for both crossing and interval
        /// notifications.
        /// </summary>
        NOTIFY_THRESHOLD_CROSSING_MASK = 1 << 0,
        /// <summary>
        /// Asks for notifications at the configured interval.
        /// </summary>
        NOTIFY_WITH_INTERVAL_MASK      = 1 << 1,
        /// <summary>
        /// Asks for an initial notification.
        /// </summary>
        NOTIFY_INITIAL                 = 1 << 2,
    }
}
