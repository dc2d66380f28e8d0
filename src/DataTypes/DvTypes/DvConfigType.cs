namespace MiteRia.DataTypes.DvTypes
{
    /// <summary>
    /// Kind of second-stage (detection verification) configuration: by echo condition of the
    /// microphone signal, or for the reference channel.
    /// </summary>
    public enum DvConfigType
    {
        WovNonEcho = 0,
        WovEcho = 1,
        WovReference = 2
    }
}
