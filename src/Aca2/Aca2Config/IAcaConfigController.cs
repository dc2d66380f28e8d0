namespace MiteRia.Aca2.Aca2Config
{
    using MiteRia.Feature.ClientLayer.Configuration;

    /// <summary>
    /// Merges the clients' ACA configurations into the one the detector runs with.
    /// </summary>
    public interface IAcaConfigController : IAcaConfigObserver, IConfigController<AcaConfigStruct>
    {
    }
}
