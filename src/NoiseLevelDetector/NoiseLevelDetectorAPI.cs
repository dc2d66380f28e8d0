/*
 * NLD status codes and the packed native layout of an event notification payload.
 */
namespace MiteRia.NoiseLevelDetector
{
    using System.Runtime.InteropServices;

    public enum CALRINO_NLDAPI_STATUS
    {
        CALRINO_NLDAPI_STATUS_SUCCESS                  = 0,
        CALRINO_NLDAPI_STATUS_GENERIC_FAILURE          = 1,
        CALRINO_NLDAPI_STATUS_COMMUNICATION_LOST       = 2,
        /// <summary>
        /// Zero is success. The codes after COMMUNICATION_LOST name outcomes that are not plain
        /// failures: already done, already registered and cancelled.
        /// </summary>
        CALRINO_NLDAPI_OPERATION_ALREADY_DONE          = 3,
        CALRINO_NLDAPI_EVENT_ALREADY_REGISTERED        = 4,
        CALRINO_NLDAPI_OPERATION_CANCELLED             = 5,
    }

    /// <summary>
    /// NLD event notification payload: header and result.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Calrino_NLD_Event_Notification_Payload
    {
        /// <summary>
        /// Pack = 1 lays the header and result back to back with no padding.
        /// </summary>
        public Calrino_NLD_Event_Notification_Payload_Header payloadHeader;
        public Calrino_NLD_Result nldResult;
    }
}
