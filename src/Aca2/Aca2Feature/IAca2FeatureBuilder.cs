/*
 * Declares one step that builds a given ACA2 feature, reporting success as a bool.
 */
namespace MiteRia.Aca2.Aca2Feature
{
    public interface IAca2FeatureBuilder
    {
        bool Build(IAca2Feature _aca2Feature);
    }
}
