/*
 * Defines the notification type codes carried in the first header byte and the modes that decide
 * when queued notifications are signalled.
 */
namespace MiteRia.DataTypes.OedNotificationTypes {

    public enum OedNotificationType : byte {
        Unrecognized = 0,
        KeyPhraseDetection = 1,
        StreamDataReady = 2,
        CortanaStreamState = 3,
        AcaDetection = 4,
        MockNotification = 255
    }

    public enum OedNotificationsHandlingModes {
        Single,
        Threshold,
        Drain,
        /// <summary>
        /// Alias with value 0, so Immediate and Single behave identically.
        /// </summary>
        Immediate = Single
    }
}
