/*
 * Tags a notification class with the OedNotificationType it represents.
 */
using MiteRia.DataTypes.OedNotificationTypes;

namespace MiteRia.OedNotifications
{
    using System;
    public class NotificationAttributes : Attribute
    {
        public OedNotificationType Type { get; set; }
    }
}
