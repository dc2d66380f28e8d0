namespace MiteRia.NoiseLevelDetector.ClientManager
{
    using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
    using MiteRia.NoiseLevelDetector.Configuration;

    /// <summary>
    /// A noise level client, keyed by its ulong client key.
    /// </summary>
    public interface INLDClient : IClient<ulong, NLDConfig, NLDClientReportEx>
    {
    }
}
