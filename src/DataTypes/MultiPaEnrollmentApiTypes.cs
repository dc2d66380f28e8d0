/*
 * Lists the multi key-phrase enrollment API variants, with Unknown as the default value 0.
 */
namespace MiteRia.DataTypes {
    public enum MultiPaEnrollmentApiTypes : int {
        Unknown,
        KeyPhraseOnly,
        KeyPhraseWithCommand
    }
}
