namespace MiteRia.Misc.DirectoryExplorer
{
    /// <summary>
    /// Directory type
    /// </summary>
    public enum DirectoryType
    {
        /// <summary>
        /// Contains the DSP Package binary
        /// </summary>
        SinglePa = 0,

        /// <summary>
        /// Contains the DSP Package binaries listed on a multiPA_binaries file in the folder root
        /// </summary>
        MultiPa,
    }

    /// <summary>
    /// Directory explorer interface
    /// </summary>
    public interface IDirectoryExplorer
    {
        /// <summary>
        /// Determines if the directory contains enough information to be considered valid
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        bool IsDirectoryValid();

        /// <summary>
        /// Searches directory and creates a map depending on files found on directory
        /// </summary>
        void ReMap();
    }
}
