namespace MiteRia.DataTypes.ComTypes
{
    /// <summary>
    /// Audio endpoint device state, as the multimedia device API reports it; every value above
    /// Active means the endpoint cannot be used.
    /// </summary>
    public enum DeviceState : uint
    {
        Active = 0x1,
        Disabled = 0x2,
        NotPresent = 0x4,
        Unplugged = 0x8
    }
}
