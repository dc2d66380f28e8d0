using MiteRia.DataTypes;

namespace MiteRia.Misc.DirectoryExplorer
{
    /// <summary>
    /// Creates the explorer of a models directory of the given kind for one configuration stage.
    /// </summary>
    public static class DirectoryExplorerFactory
    {
        public static IDirectoryExplorer Create(string _dirPath, DirectoryType _directoryType, ConfigurationStage _stage)
        {
            if (_directoryType == DirectoryType.MultiPa)
            {
                return new MultiPa.MultiPaModelsExplorer(_dirPath, _stage);
            }

            return new ModelsDirectoryExplorer(_dirPath, _stage);
        }
    }
}
