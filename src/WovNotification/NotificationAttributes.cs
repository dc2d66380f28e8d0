/*
 * Marks a notification class with the header type code that the factory matches against a buffer's
 * first byte.
 */
namespace MiteRia.WovNotification {
    using DataTypes.WovNotificationTypes;
    using System;

    public class NotificationAttributes : Attribute {
        public OedNotificationTypes Type { get; set; }
    }
}
