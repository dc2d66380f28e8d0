/*
 * Uint property ID; Modules is 1, and no member has the default value 0.
 */
namespace MiteRia.DataTypes
{
    public enum KsPropertyAudioProcessing : uint
    {
        Modules = 1,
    }
}
