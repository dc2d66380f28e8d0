namespace MiteRia.DataTypes
{
    /// <summary>
    /// Status of the multi-channel WoV configuration and enrollment library calls.
    /// </summary>
    public enum MultiChannelWovStatusCode
    {
        MULTICHANNELWOV_STATUS_OK = 0,
        MULTICHANNELWOV_STATUS_OPERATION_FAILED = 1,
        Ok = MULTICHANNELWOV_STATUS_OK,
        Success = MULTICHANNELWOV_STATUS_OK
    }

    /// <summary>
    /// How the speaker identification library processes the enrollment data internally.
    /// </summary>
    public enum MultiChannelWoVSidInternalDataProcessingType
    {
        None = 0,
        Normalized = 1
    }
}
