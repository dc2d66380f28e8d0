namespace MiteRia.DataTypes.PchType
{
    /// <summary>
    /// Platform controller hub generations, found from the audio controller's hardware id.
    /// </summary>
    public enum PchTypes
    {
        Unknown = 0,
        GeminiLake,
        KabyLake,
        CanonLake,
        IceLake,
        LakeField,
        TigerLake,
        ElkhartLake,
        AlderLake,
        MeteorLake
    }
}
