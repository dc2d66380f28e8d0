namespace MiteRia.DataTypes
{
    /// <summary>
    /// This enum lists base component directory conventions
    /// of InstalledPackageDriver.exe
    /// </summary>
    public enum ImmutableDirType
    {
        /// <summary>
        /// Names the folder conventions used for immutable component directories.
        /// </summary>
        Preprocessing,
        Service
    }
}
