namespace MiteRia.NoiseLevelDetector.Feature
{
    using MiteRia.Core.EndpointManagement;

    /// <summary>
    /// INLD feature builder interface.
    /// </summary>
    public interface INLDFeatureBuilder
    {
        /// <summary>
        /// Builds the specified NLD feature.
        /// and use the given _endpointProxy as a target audio endpoint
        /// </summary>
        /// <param name="_nldFeature">The NLD feature.</param>
        /// <param name="_endpointProxy">The endpoint proxy.</param>
        void Build(INLDFeature _nldFeature, IKsEndpointProxy _endpointProxy);
    }
}
