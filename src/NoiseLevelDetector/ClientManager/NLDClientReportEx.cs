/*
 * Pairs an NLD client report with a rising flag given by the caller. The constructor fills the
 * report from a notification payload, copying the current noise level, the crossed threshold and
 * the notification mask, and it sets the threshold's histeresis_mBA to 0.
 */
namespace MiteRia.NoiseLevelDetector.ClientManager
{
    public struct NLDClientReportEx
    {
        public NLDClientReport Report;
        public bool IsRising;

        public NLDClientReportEx(Calrino_NLD_Event_Notification_Payload2 _notification, bool isRising)
        {
            Report.currentNoiseLevel_mBA = _notification.nldResult.currentNoiseLevel_mBA;
            Report.detectedNoiseThreshold.threshold_mBA = _notification.nldResult.crossedNoiseThreshold_mBA;
            Report.detectedNoiseThreshold.histeresis_mBA = 0;

            Report.notificationMask = _notification.nldResult.notificationMask;

            IsRising = isRising;
        }

        public override string ToString()
        {
            return $"Report: {Report}, IsRising: {IsRising}";
        }
    }
}
