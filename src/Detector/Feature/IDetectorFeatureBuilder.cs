namespace MiteRia.Detector.Feature
{
    using MiteRia.Core.EndpointManagement;

    /// <summary>
    /// IDetectorFeatureBuilder
    /// </summary>
    public interface IDetectorFeatureBuilder
    {
        /// <summary>
        /// Builds the specified detector feature.
        /// Use the given _endpointProxy to get information about the targeted audio endpoint
        /// </summary>
        /// <param name="_detectorFeature">The detector feature.</param>
        /// <param name="_endpointProxy">_endpointProxy is not used in DFB for time being, is planned to  be used in the future</param>
        /// <returns>true on success, false otherwise</returns>
        bool Build(IDetectorFeature _detectorFeature, IKsEndpointProxy _endpointProxy);
    }
}
