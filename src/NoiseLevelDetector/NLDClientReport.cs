namespace MiteRia.NoiseLevelDetector
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// What a client receives for one notification: the current level, the threshold it concerns
    /// and the kind of notification.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NLDClientReport
    {
        public UInt16 currentNoiseLevel_mBA;
        public NoiseLevelDetectorThreshold detectedNoiseThreshold;
        public NLDNotificationMask notificationMask;

        public override string ToString() => $"level {currentNoiseLevel_mBA} mBA, threshold {detectedNoiseThreshold}, {notificationMask}";
    }
}
