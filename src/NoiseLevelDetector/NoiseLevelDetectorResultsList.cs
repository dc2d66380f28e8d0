namespace MiteRia.NoiseLevelDetector
{
    using MiteRia.NoiseLevelDetector.NLDSensorManagement;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Noise Level Detector Results List
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NoiseLevelDetectorResultsList
    {
        /// <summary>
        /// The count of results
        /// </summary>
        public UInt32 resultsCount;

        /// <summary>
        /// The list of results
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NLDConstants.MaxThresholdsCount)]
        public NLDConfigureStatus[] resultsList;
    }
}
