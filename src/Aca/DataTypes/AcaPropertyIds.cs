/*
 * Uint-backed property IDs for arming (0) and disarming (1).
 */
namespace MiteRia.Aca.DataTypes
{
    public enum AcaPropertyIds : uint
    {
        KsPropertyFenmeDorArm = 0,
        KsPropertyFenmeDorDisarm = 1
    }
}
