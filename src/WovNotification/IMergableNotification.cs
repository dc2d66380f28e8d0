/*
 * Declares the merge hook the queue calls on its front entry and the factory contract that turns
 * raw bytes into such entries.
 */
namespace MiteRia.WovNotification {
    using System.Collections.Generic;

    public interface IMergableNotification {
        void Merge(ref List<IMergableNotification> _mergableNotificationList);
    }

    public interface IOedNotificationFactory {
        IMergableNotification CreateNotification(byte[] _notification);
    }
}
