/*
 * Lists outcomes of configuring detector clients and thresholds, with SUCCESS fixed at zero and
 * later values counting up.
 */
namespace MiteRia.NoiseLevelDetector.NLDSensorManagement
{
    public enum NLDConfigureStatus
    {
        SUCCESS = 0,
        CLIENT_ALREADY_EXISTS,
        CLIENT_NOT_FOUND,
        THRESHOLD_ALREADY_REGISTERED,
        THRESHOLD_NOT_FOUND,      
        THRESHOLD_LIST_FULL,
        THRESHOLD_NO_LONGER_NEEDED,
        THRESHOLD_COLLISION,
        INTERNAL_ERROR
    }
}
