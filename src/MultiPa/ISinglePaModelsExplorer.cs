namespace MiteRia.MultiPa
{
    using MiteRia.DataTypes;
    using MiteRia.Misc.DirectoryExplorer;

    /// <summary>
    /// SinglePa Models Explorer interface
    /// </summary>
    public interface ISinglePaModelsExplorer
    {
        /// <summary>
        /// Verifies that all models necessary for a specific stage are present
        /// </summary>
        /// <param name="_stage">Configuration stage to verify</param>
        /// <returns>True if all files are found, false otherwise</returns>
        bool AreRequiredFilesAvailable(ConfigurationStage _stage);

        /// <summary>
        /// Gets the path of a given file for a specific configuration stage
        /// </summary>
        /// <param name="_modelFile">Required file type</param>
        /// <param name="_stage">Configuration stage</param>
        /// <returns>Absolute path of the file</returns>
        string GetFilePath(ModelFile _modelFile, ConfigurationStage _stage);
    }
}
