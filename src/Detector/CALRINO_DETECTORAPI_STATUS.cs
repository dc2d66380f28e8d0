/*
 * Status codes for the detector API: the two negative values cover callback and buffer conditions,
 * zero is success, and positive values are failures.
 */
namespace MiteRia.Detector
{
    using static MiteRia.DetectionVerification.DvdTypes;

    public enum CALRINO_DETECTORAPI_STATUS
    {
        CALRINO_DETECTORAPI_STATUS_CALLBACK_UNREGISTERED = -2,
        CALRINO_DETECTORAPI_STATUS_BUFFER_TO_SMALL       = -1,
        CALRINO_DETECTORAPI_STATUS_SUCCESS                    = 0,
        /// <summary>
        /// Both aliases equal SUCCESS, so a detector report and a detection success cannot be told
        /// apart from plain success.
        /// </summary>
        CALRINO_DETECTORAPI_STATUS_DETECTOR_REPORT            = CALRINO_DETECTORAPI_STATUS_SUCCESS,
        CALRINO_DETECTORAPI_DETECTION_SUCCESS                 = CALRINO_DETECTORAPI_STATUS_SUCCESS,
        CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE            = 1,
        CALRINO_DETECTORAPI_STATUS_COMMUNICATION_LOST         = 2,
        /// <summary>
        /// From here the values are implicit and count up from 2: this one is 3, and
        /// DETECTOR_ENDPOINT_MIGRATION is 9. Inserting a member shifts every value after it.
        /// </summary>
        CALRINO_DETECTORAPI_STATUS_COMMUNICATIONDLL_NOT_INITIALIZED ,
        CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED      ,
        CALRINO_DETECTORAPI_STATUS_CALLBACK_NOT_REGISTERED      ,
        CALRINO_DETECTORAPI_STATUS_DETECTOR_ALREADY_INSTANTIATED,
        CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_INSTANTIATED    ,
        CALRINO_DETECTORAPI_STATUS_PROCESSING_TERMINATED        ,
        CALRINO_DETECTORAPI_STATUS_DETECTOR_ENDPOINT_MIGRATION  ,
    }

}
