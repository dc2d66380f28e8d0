/*
 * Request is 0, so default(AcaStreamConfiguratorType) is Request; Global is 1.
 */
namespace MiteRia.Aca.DataTypes
{
    public enum AcaStreamConfiguratorType
    {
        Global = 1,
        Request = 0
    }
}
