/*
 * Meeting transcription status codes. TRANSCRIPTION_REPORT is an alias of SUCCESS, and both are
 * zero.
 */
namespace MiteRia.MeetingTranscription
{
    public enum CALRINO_MTAPI_STATUS
    {
        CALRINO_MTAPI_STATUS_SUCCESS,
        CALRINO_MTAPI_STATUS_TRANSCRIPTION_REPORT  = CALRINO_MTAPI_STATUS_SUCCESS,
        CALRINO_MTAPI_STATUS_GENERIC_FAILURE       = 1,
        CALRINO_MTAPI_STATUS_COMMUNICATION_LOST    = 2,
    }
}
