/*
 * Builds notification objects from raw buffers by reflection. The constructor collects every type
 * that implements IMergableNotification in the assemblies loaded at that moment.
 * CreateNotification matches the buffer's first byte to a type's NotificationAttributes and
 * invokes that type's byte-array constructor. Every failure path logs an error and returns null
 * instead of throwing.
 */
namespace MiteRia.WovNotification {
    using MiteRia.OedNotifications;
    using DataTypes.OedNotificationTypes;
    using Logger;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;

    public class OedNotificationFactory : IOedNotificationFactory {
        private const uint NotificationTypeOffset = 0;

        private List<Type> m_notificationTypes;

        public OedNotificationFactory() {
            m_notificationTypes = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                // Abstract bases and types without the attribute are collected too, but they never
                // match in CreateNotification.
                IEnumerable<TypeInfo> notificationTypes = assembly.DefinedTypes.Where(type => type.ImplementedInterfaces.Contains(typeof(IMergableNotification)));
                m_notificationTypes.AddRange(notificationTypes);
            }
        }

        public IMergableNotification CreateNotification(byte[] _notification) {
            IMergableNotification notification = null;
            // Strictly greater than the 17-byte header, so a header-only buffer is rejected.
            if (_notification.Length > 17) {
                OedNotificationType type = (OedNotificationType)_notification[0];
                try {
                    foreach (Type notificationType in m_notificationTypes) {
                        NotificationAttributes notificationTypeAttribute = notificationType.GetCustomAttribute(typeof(NotificationAttributes)) as NotificationAttributes;
                        if (notificationTypeAttribute != null && type == notificationTypeAttribute.Type) {
                            // Needs a public constructor taking one byte[], and the first matching
                            // type wins. Exceptions from that constructor, such as a too-short
                            // buffer, arrive wrapped and are logged below.
                            notification = Activator.CreateInstance(notificationType, _notification) as IMergableNotification;
                            break;
                        }
                    }
                    if (notification == null) {
                        AudioServiceLogger.Instance.LogMessage("Notification didn't match to any known notification type.", EventLogEntryType.Error);
                    }
                }
                catch (Exception e) {
                    AudioServiceLogger.Instance.LogMessage(string.Format("Could not create notification. Inner msg: {0}", e), EventLogEntryType.Error);
                }
            }
            else {
                AudioServiceLogger.Instance.LogMessage(string.Format("Too small notification size: {0}.", _notification.Length), EventLogEntryType.Error);
            }
            return notification;
        }
    }
}
