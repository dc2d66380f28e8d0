namespace MiteRia.Aca2.Aca2Config
{
    using MiteRia.Feature.ClientLayer.Configuration;

    /// <summary>
    /// The scenes and events one ACA client asked for.
    /// </summary>
    public interface IAcaDetectionConfig : IDetectionConfig<AcaConfigStruct>
    {
    }
}
