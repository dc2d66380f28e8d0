/*
 * Power modes: LPAL, HPAL, and -1 as the unknown value.
 */
namespace MiteRia.DataTypes
{
    public enum eIntcPowerModeType
    {
        UnknownPowerMode = -1,
        LPAL = 0,
        HPAL = 1,
    }
}
