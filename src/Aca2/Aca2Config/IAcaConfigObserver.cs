namespace MiteRia.Aca2.Aca2Config
{
    using MiteRia.Feature.ClientLayer.Configuration;

    /// <summary>
    /// Told of each client's ACA configuration as it is added and removed.
    /// </summary>
    public interface IAcaConfigObserver : IConfigObserver<ulong, AcaConfigStruct>
    {
    }
}
