/*
 * The handler method has the EventHandler<AcaNotification> shape, so it can subscribe to
 * OnAcaEventNotificationReceived.
 */
using MiteRia.OedNotifications;

namespace MiteRia.Aca.Notification
{
    public interface IAcaNotificationHandler
    {
        void HandleAcaNotificationReceived(object _sender, AcaNotification _eventArgs);
    }
}
