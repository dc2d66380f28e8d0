/*
 * KS property ids for arming, disarming, configuring and reading the NLD payload.
 */
namespace MiteRia.NoiseLevelDetector.DataTypes
{
    /// <summary>
    /// NLD property ids enum.
    /// </summary>
    public enum NLDPropertyIds : uint
    {     
        KsPropertyIntelNLDArm           = 0,
        KsPropertyIntelNLDDisarm        = 1,
        /// <summary>
        /// The values are explicit and not contiguous, so 2, 4, 5 and 6 are not taken here.
        /// </summary>
        KsPropertyIntelNLDConfigure     = 3,
        KsPropertyIntelNLDGetPayload    = 7
    }
}
