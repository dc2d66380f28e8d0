namespace MiteRia.DataTypes.KsProperty.IntelModuleConfigurationAPI
{
    /// <summary>
    /// The driver's audio-processing KS properties, as the detector feature holds them; nothing in
    /// the build calls a member of it yet.
    /// </summary>
    public interface IIntelAudioProcessingKsProperty
    {
    }
}
