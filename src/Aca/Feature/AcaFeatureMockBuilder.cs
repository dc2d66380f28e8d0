using MiteRia.Proxy.AcaProxy;

namespace MiteRia.Aca.Feature
{
    /// <summary>
    /// The builder AcaFeature.Uninitialize runs: the feature's proxy becomes the dummy one, which
    /// reaches no driver.
    /// </summary>
    public class AcaFeatureMockBuilder : IAcaFeatureBuilder
    {
        public void Build(IAcaFeature _acaFeature)
        {
            _acaFeature.Proxy = new AcaProxyDummyImplementation();
        }
    }
}
