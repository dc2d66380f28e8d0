namespace MiteRia.NoiseLevelDetector.EndpointManagement
{
    using MiteRia.Core.EndpointManagement;

    /// <summary>
    /// NLD Endpoint Selector
    /// </summary>
    public interface INLDEndpointSelector
    {
        /// <summary>
        /// Gets the NLD endpoint
        /// </summary>
        IKsEndpointProxy GetNLDEndpoint();
    }
}
