/*
 * Unknown is declared first, so it takes value 0 and is the default.
 */
namespace MiteRia.DataTypes
{
    public enum EnrollmentRecordingType
    {
        Unknown,
        KeyPhraseOnly,
        KeyPhraseWithCommand
    };
}
