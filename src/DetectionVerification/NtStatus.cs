/*
 * Names three NTSTATUS codes; by the standard severity bits, 0x80000005 is a warning and
 * 0xC0000001 an error.
 */
namespace MiteRia.DetectionVerification
{
    public enum NtStatus : uint
    {
        // Success
        STATUS_SUCCESS = 0x00000000,

        STATUS_UNSUCCESSFUL = 0xC0000001,

        STATUS_BUFFER_OVERFLOW = 0x80000005,
    }
}
