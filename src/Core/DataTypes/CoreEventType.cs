namespace MiteRia.Core.DataTypes
{
    /// <summary>
    /// Event types that may be inserted into CoreQueue
    /// </summary>
    public enum CoreEventType
    {
        /// <summary>
        /// Only endpoint changes are queued for now.
        /// </summary>
        EndpointChanged,
        /// <summary>
        /// A user's session logged off; the argument is its session id (uint).
        /// </summary>
        SessionLogoff,
        /// <summary>
        /// The host sent a power event; the argument is its PowerBroadcastStatus.
        /// </summary>
        PowerEvent,
        /// <summary>
        /// The display power state changed; the argument is its MonitorPowerState.
        /// </summary>
        MonitorPowerEvent,
    }
}
