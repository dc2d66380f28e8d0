namespace MiteRia.DataTypes.WovNotificationTypes {

    /// <summary>
    /// The values must match the first byte of each driver notification.
    /// </summary>
    public enum OedNotificationTypes : byte {
        Unrecognized = 0,
        KeyPhraseDetection = 1,
        StreamDataReady = 2,
        MockNotification = 255
    }

    /// <summary>
    /// When readers are signalled: after each item, every 10 items, or once a batch is drained.
    /// </summary>
    public enum OedNotificationsHandlingModes {
        Single,
        Threshold,
        Drain
    }
}
