namespace MiteRia.NoiseLevelDetector
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// NoiseLevelDetectorThresholdsList structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NoiseLevelDetectorThresholdsList
    {
        /// <summary>
        /// Number of Thresholds per client 
        /// </summary>
        public UInt32 thresholdsCount;

        /// <summary>
        /// List of Thresholds
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NLDConstants.MaxThresholdsCount)]
        public NoiseLevelDetectorThreshold[] thresholdsList;
    }
}
