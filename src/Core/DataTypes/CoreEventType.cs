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
    }
}
