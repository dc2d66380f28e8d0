using System;
using System.Runtime.InteropServices;

namespace MiteRia.Aca.DataTypes
{
    /// <summary>
    /// Negative and positive values both mean failure; only zero is success. Proxy methods return
    /// these codes as uint.
    /// </summary>
    public enum AcaStatus : int
    {
        AcaStatusBufferTooSmall = -1, // Buffer received is too small for the operation and/or configuration
        AcaStatusSuccess = 0, // Success
        AcaStatusError = 1, // Internal ACA error
        AcaStatusInvalidConfig = 2, // Invliad configuration file incosistent with expected fields
        AcaStatusMissingConfigData = 3, // Missing data in configuration file
        AcaStatusInvalidAcaIpPath = 4, // Invalid path
        AcaStatusBufferNotInitialized = 5, //Buffer has not yet been initialized
        AcaStatusIncorrectModuleId = 6, // Incorrect module ID provided
        AcaStatusInvalidConfBlob = 7, // Confifuration Blob is not consistent with ACA
        AcaStatusDetectionVerificationFailed = 8, // Detection routine failed
        AcaStatusRequestAlreadyExists = 9, // Request for same mode and event already exists
        AcaStatusRequestNotFound = 10, // Request for same mode and event not found for Cancel 
        AcaStatusStreamNotFound = 11, // Adding a parameter to a non existing stream
        AcaStatusNoDetection = 12, // A call was made asking for payload size but no sound was yet
                                   // received by the pipeline
        AcaStatusMoreEventsFound = 13, // The buffer The buffer passed to ACADetectorGetConfigDetails did not have space
    }

    /// <summary>
    /// Pack = 1 keeps the layout byte-for-byte with the native struct, with no padding added.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AcaHeader
    {
        public UInt32 Size;
    }

    /// <summary>
    /// The field order Frequency then Duration must match the native policy struct it is passed as.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AcaPolicy
    {
        private uint Frequency;
        private uint Duration;
    }

    /// <summary>
    /// These numeric values must match what the native pipeline reports.
    /// </summary>
    public enum AcaSoundType
    {
        AcaEvent = 0, //!< Copylink detected sound type property is event
        AcaContext = 1, //!< Copylink detected sound type property is context
        AcaSound = 2 //!< Copylink detected sound type property is sound
    }
}
