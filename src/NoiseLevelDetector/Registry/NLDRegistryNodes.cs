/*
 * Holds registry value names for NLD settings; the registry controller reads three of them, each
 * with its own default.
 */
namespace MiteRia.NoiseLevelDetector.Registry
{
    public class NLDRegistryNodes
    {
        public const string NLDNotificationMaskPathName = @"NLDNotificationMask";
        public const string NLDThresholdMinIntervalPathName = @"NLDThresholdMinInterval";
        public const string NLDIntervalPathName = @"NLDInterval";
        public const string NLDMeasurePeriodPathName = @"NLDMeasurePeriod_ms";
    }
}
