/*
 * Status codes used across the detector and request layers, stored as int; 0 means success, and
 * every failure code is nonzero.
 */
namespace FenmeDor.DataTypes
{
    // Enums
    public enum AcaStatus : int
    {
        /// <summary>
        /// The only negative code, so a test for a value below zero singles out a buffer that is
        /// too small.
        /// </summary>
        AcaStatusBufferTooSmall = -1,
        AcaStatusSuccess = 0,
        /// <summary>
        /// AcaStatusOk and AcaStatusSuccess are both 0, so Enum.ToString on 0 may return either
        /// name.
        /// </summary>
        AcaStatusOk = AcaStatusSuccess,
        AcaStatusError = 1,
        AcaStatusInvalidConfig = 2,
        AcaStatusMissingConfigData = 3,
        AcaStatusInvalidAcaIpPath = 4,
        AcaStatusBufferNotInitialized = 5,
        AcaStatusIncorrectModuleId = 6,
        AcaStatusInvalidConfBlob = 7,
        AcaStatusDetectionVerificationFailed = 8,
        AcaStatusRequestAlreadyExists = 9,
        AcaStatusRequestNotFound = 10,
        AcaStatusStreamNotFound = 11,
        AcaStatusNoDetection = 12,
        AcaStatusMoreEventsFound = 13,
        AcaStatusNoAcaEndpointAvailable = 14,
        /// <summary>
        /// From here on the names drop the AcaStatus prefix, and the values continue from 15 to 18.
        /// </summary>
        InsufficientResources = 15,
        NotificationHandleNotRegistered = 16,
        NotificationHandleAlreadyRegistered = 17,
        EndpointNotAvailable = 18,
    }
}
