namespace MiteRia.Misc.DirectoryExplorer
{
    /// <summary>
    /// How a model file is recognized in a models directory (a part of its name) and whether the
    /// directory is usable without it.
    /// </summary>
    public class ModelFileInfo
    {
        public ModelFileInfo(string _matchPattern, bool _isMandatory)
        {
            MatchPattern = _matchPattern;
            IsMandatory = _isMandatory;
        }

        public string MatchPattern { get; }

        public bool IsMandatory { get; }
    }
}
