/*
 * Mergeable notification. Merge takes its list by ref, so an implementation may replace the list
 * itself.
 */
using System.Collections.Generic;

namespace MiteRia.OedNotifications
{
    public interface IMergableNotification
    {
        void Merge(ref List<IMergableNotification> _mergableNotificationList);
    }
}
