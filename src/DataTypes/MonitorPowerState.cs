namespace MiteRia.DataTypes
{
    /// <summary>
    /// Display power state as the host reports it in the monitor power setting notification.
    /// </summary>
    public enum MonitorPowerState
    {
        Off = 0,
        On = 1,
        Dimmed = 2
    }
}
