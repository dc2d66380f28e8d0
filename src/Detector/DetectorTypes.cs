namespace MiteRia.Detector
{
    /// <summary>
    /// Defines the different types of module used by the Detector.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly",
        MessageId = "SW", Justification = "Custamm enums - case relaxed")]
    public enum DetectorModuleType
    {
        DetectorModuleTypeSW,
        DetectorModuleTypeDvd,
        DetectorModuleTypeFW
    }

    /// <summary>
    /// Defines the result codes used by the Detector Engine.
    /// </summary>
    public enum DetEngineStatusCode : uint
    {
        /// <summary>
        /// NEED_MORE_DATA is zero, so a zeroed status reads as still waiting for more data.
        /// </summary>
        NEED_MORE_DATA = 0,
        DETECTION_REJECTED = 1,
        DETECTION_CONFIRMED = 2
    }
}
