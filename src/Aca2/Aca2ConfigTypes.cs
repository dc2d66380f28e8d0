/*
 * Enumerations shared by the ACA code: ACA API status codes, parameter identifiers, and detection
 * states that separate event transitions and levels from the freshness of scene results.
 */
namespace MiteRia.Aca2
{
    public enum CALRINO_ACAAPI_STATUS
    {
        CALRINO_ACAAPI_STATUS_SUCCESS = 0,
        /// <summary>
        /// Shares the value 0 with SUCCESS, so both names compare equal.
        /// </summary>
        CALRINO_ACAAPI_STATUS_RESULT_REPORT = 0,
        CALRINO_ACAAPI_STATUS_GENERIC_FAILURE = 1,
        CALRINO_ACAAPI_STATUS_COMMUNICATION_LOST = 2,
        CALRINO_ACAAPI_OPERATION_ALREADY_DONE = 3,
        CALRINO_ACAAPI_EVENT_ALREADY_REGISTERED = 4,
        CALRINO_ACAAPI_OPERATION_CANCELLED = 5
    }
    public enum Aca2ParameterID : uint
    {
        CONFIG_BLOB = 0,
        SUBMIT = 1
    }
    
    /// <summary>
    /// Byte-backed, so each state takes one byte when stored or marshaled.
    /// </summary>
    public enum AcaState : byte
    {
        ACA_EVENT_LOW_STATE = 0,
        ACA_EVENT_BEGIN = 1,
        ACA_EVENT_HIGH_STATE = 2,
        ACA_EVENT_END = 3,
        ACA_SCENE_RESULT_UP_TO_DATE = 4,
        ACA_SCENE_NEW_RESULT = 5,
        ACA_SCENE_CHANGED = 6,
        ACA_SCENE_RESULT_UNAVAILABLE = 7
    }

}
