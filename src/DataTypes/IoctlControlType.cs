namespace MiteRia.DataTypes
{
    /// <summary>
    /// Oed is the first member, so it is the default value of this enum.
    /// </summary>
    public enum IoctlControlType
    {
        // ReSharper disable InconsistentNaming
        Oed,
        Hpal
    };
}
