/*
 * Enums shared by device and driver code: configuration stages, device event kinds, IOCTL feature
 * ids, WoV parameter ids and the WoV API mode.
 */
namespace MiteRia.DataTypes
{
    public enum ConfigurationStage
    {
        UltraLowPower = 0,
        LowPower = 1,
        HighPower = 2,
        ExclusiveMode = 3
    }

    public enum DeviceEventType
    {
        DefaultDeviceChange = 0,
        DeviceAdded = 1,
        DeviceRemoved = 2,
        DeviceStateChanged = 3
    }

    /// <summary>
    /// Feature ids are uint values set only in the upper 16 bits, with the lower 16 bits clear.
    /// AWARENESS jumps to 0x00100000.
    /// </summary>
    public enum IOCTL_FEATURE : uint
    {
        FEATURE_WOV = 0x00010000u,
        FEATURE_AEC = 0x00020000u,
        FEATURE_MICSELECTOR = 0x00030000u,
        FEATURE_ACA = 0x00040000u,
        FEATURE_AWARENESS = 0x00100000u
    }

    public enum IOCTL_WOV_PARAMETER : uint
    {
        PARAM_WOV_ENABLE_FLAG = 0u,
        PARAM_MAX_WUP_DATA_SIZE = 1u,
        PARAM_WUP_CONFIG_DATA = 2u,
        PARAM_WOV_API_MODE = 3u,
        PARAM_WOV_DETECTION_CLASSIFICATION = 4u,
        PARAM_WOV_KP_BUFFER_SIZE = 5u,
        PARAM_WOV_ONSET_BUFFER_SIZE = 6u,
        /// <summary>
        /// Value 7 is skipped between ONSET_BUFFER_SIZE (6) and DRIVER_STAGE_ENABLE (8).
        /// </summary>
        PARAM_WOV_DRIVER_STAGE_ENABLE = 8u,
        PARAM_WOV_DRIVER_STAGE_CONFIG = 9u,
        PARAM_WOV_DRIVER_STAGE_PP_CONFIG = 10u,
        PARAM_WOV_STAGE_STATS_ENABLE = 11u,
        PARAM_WOV_STAGE_STATS_READ = 12u,
        PARAM_WOV_STAGE_REFERENCE_CONFIG = 13u,
        PARAM_WUP_ULP_CONFIG_DATA = 14u,
        /// <summary>
        /// These five names are aliases that equal earlier members; for example,
        /// PARAM_WOV_CONFIG_DATA is 9, the same as DRIVER_STAGE_CONFIG.
        /// </summary>
        PARAM_WOV_MASTER_ENABLED = PARAM_WOV_ENABLE_FLAG,
        PARAM_WOV_ONSET_BUFFER_MS = PARAM_WOV_ONSET_BUFFER_SIZE,
        PARAM_WOV_SECOND_STAGE_ENABLED = PARAM_WOV_DRIVER_STAGE_ENABLE,
        PARAM_WOV_CONFIG_DATA = PARAM_WOV_DRIVER_STAGE_CONFIG,
        PARAM_WOV_PP_CONFIG_DATA = PARAM_WOV_DRIVER_STAGE_PP_CONFIG
    }

    public enum Calrino_WOV_API_Mode
    {
        Calrino_WOV_API_Mode_Intel = 0,
        Calrino_WOV_API_Mode_Windows_VAD = 1,
        /// <summary>
        /// MAX_Mode equals Windows_VAD (1), so it marks the highest mode rather than adding one,
        /// and the value 1 carries both names.
        /// </summary>
        Calrino_WOV_API_MAX_Mode = 1
    }
}
