/*
 * Says whether a configuration step runs before or after the stream is created.
 */
namespace MiteRia.Aca.DataTypes
{
    public enum AcaStreamConfiguratorSequence
    {
        PreStreamCreation,
        PostStreamCreation
    }
}
