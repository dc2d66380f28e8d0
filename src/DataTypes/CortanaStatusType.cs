/*
 * Explicit values: destroyed is 0 and created is 1, so the default value is destroyed.
 */
namespace MiteRia.DataTypes
{
    public enum CortanaStatusType
    {
        CortanaStreamDestroyed = 0,
        CortanaStreamCreated = 1
    }
}
