using System.IO;
using System.Linq;

namespace MiteRia.Misc.DirectoryExplorer
{
    /// <summary>
    /// Model files in the models root that every assistant shares, e.g. the universal background
    /// model of speaker verification.
    /// </summary>
    public class UniversalFilesExplorer
    {
        private readonly string m_dirPath;

        public UniversalFilesExplorer(string _dirPath)
        {
            m_dirPath = _dirPath;
        }

        public string GetFilePath(UniversalFile _file)
        {
            string pattern = _file == UniversalFile.Ubm ? "*.ubm" : "*.cohort";
            return Directory.Exists(m_dirPath)
                ? Directory.GetFiles(m_dirPath, pattern).OrderBy(file => file).FirstOrDefault() ?? string.Empty
                : string.Empty;
        }

        public enum UniversalFile
        {
            Ubm,
            Cohort
        }
    }
}
