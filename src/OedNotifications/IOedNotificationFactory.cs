/*
 * Builds a mergeable notification from a raw notification byte array.
 */
namespace MiteRia.OedNotifications
{
    public interface IOedNotificationFactory
    {
        IMergableNotification CreateNotification(byte[] _notification);
    }
}
