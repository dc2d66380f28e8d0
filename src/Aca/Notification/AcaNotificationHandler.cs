/*
 * Handles incoming detection notifications. The payload is verified and parsed by the detector
 * API, and when that succeeds the request manager is updated with the parsed detection. The method
 * has an event-handler signature, so it can be attached to a notification event.
 */
using MiteRia.Aca.AcaDetectorDll;
using MiteRia.Aca.AcaRequest;
using MiteRia.Controllers.StreamAndNotifications;
using MiteRia.Logger;
using MiteRia.OedNotifications;

namespace MiteRia.Aca.Notification
{
    public class AcaNotificationHandler : IAcaNotificationHandler
    {
        private IAcaDetectorDllApi m_detectorDllApi;
        private IAcaRequestManager m_requestManager;

        public AcaNotificationHandler(IAcaDetectorDllApi _detectorDllApi,IAcaRequestManager _requestManager)
        {
            m_detectorDllApi = _detectorDllApi;
            m_requestManager = _requestManager;
        }

        public void HandleAcaNotificationReceived(object _sender, AcaNotification _notification)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                $"Handling notification: {_notification.NotificationType} - {_notification.EventId}, " +
                $"for module: {_notification.ModuleId} on mode: {_notification.ModeId}",
                ServiceLogComponentsMask.AudioService);

            // The notification's module id, size and payload go straight to the verification call.
            // The start and end values and the detection record come back as out values.
            var returnValue = m_detectorDllApi.ACADetectorVerifyDetection(
                _notification.ModuleId,
                _notification.Size,
                _notification.Payload,
                out var startPc,
                out var endPc,
                out var detectionData);

            AudioServiceLogger.Instance.LogInfoMessage(
                $"Notification parse result: {returnValue}. PC: {startPc} - {endPc}",
                ServiceLogComponentsMask.AudioService);

            // Logged whatever the status, so after a rejection the line shows whatever record the
            // API returned in that case.
            AudioServiceLogger.Instance.LogInfoMessage($"Detected sound: {detectionData.AcousticSound}.", ServiceLogComponentsMask.AudioService);

            if (returnValue == FenmeDor.DataTypes.AcaStatus.AcaStatusOk)
            {
                // The manager receives the module id, the detected sound, and details built from
                // the record and both values. Its status replaces the earlier one, but only for
                // logging.
                returnValue = m_requestManager.UpdateRequestData(_notification.ModuleId, detectionData.AcousticSound, new AcaDetectionDetails(detectionData,startPc,endPc));
                AudioServiceLogger.Instance.LogInfoMessage($"Update request data result: {returnValue}.", ServiceLogComponentsMask.AudioService);
            }
            else
            {
                // Any status other than AcaStatusOk ends handling here, and no request is updated.
                AudioServiceLogger.Instance.LogWarningMessage($"Detection rejected by aca detector dll: {returnValue}.", ServiceLogComponentsMask.AudioService);
            }
        }
    }
}
