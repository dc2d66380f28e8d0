/*
 * Fills in the components of an existing IAcaFeature; Build returns void, so it cannot hand back a
 * new instance.
 */
namespace MiteRia.Aca.Feature
{
    public interface IAcaFeatureBuilder
    {
        void Build(IAcaFeature _acaFeature);
    }
}
