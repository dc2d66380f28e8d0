namespace MiteRia.MultiPa
{
    using MiteRia.Misc.DirectoryExplorer;

    /// <summary>
    /// MultiPa Models Explorer interface
    /// </summary>
    public interface IMultiPaModelsExplorer
    {
        /// <summary>
        /// Verifies that all model types from a specific PA are available
        /// </summary>
        /// <param name="_assistant">Personal assistant to verify</param>
        /// <returns>true if all files are available, false otherwise</returns>
        bool AreMultiPaModelsAvailable(PersonalAssistant _assistant);

        /// <summary>
        /// Gets the path to the requested file from an assistant
        /// </summary>
        /// <param name="_assistant">Requested assistant</param>
        /// <param name="_file">Requested file</param>
        /// <returns>File path</returns>
        string GetFilePath(PersonalAssistant _assistant, MultiPaModelsDirectory.ModelFile _file);

        /// <summary>
        /// Gets the path to the requested file from the universal SSE's
        /// </summary>
        /// <param name="_file">Requested file</param>
        /// <returns>File path</returns>
        string GetFilePath(MultiPaModelsExplorer.ModelFile _file);

        /// <summary>
        /// Determines if the directory contains enough information to be considered valid
        /// </summary>
        /// <returns>True if valid, false otherwise</returns>
        bool IsDirectoryValid();
    }
}
