namespace MiteRia.DataTypes
{
    /// <summary>
    /// Property id values sent to the driver; zero selects the modes property.
    /// </summary>
    public enum KsPropertyAudioSignalProcessing : uint
    {
        Modes = 0, //!< Ks Aca properties mode
    };
}
