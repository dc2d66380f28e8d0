namespace MiteRia.NoiseLevelDetector
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// One noise level threshold and the hysteresis around it, both in mBA (1/100 dBA); it covers
    /// the band threshold ± hysteresis.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NoiseLevelDetectorThreshold
    {
        public UInt16 threshold_mBA;
        public UInt16 histeresis_mBA;

        public override string ToString() => $"{threshold_mBA}±{histeresis_mBA} mBA";
    }
}
