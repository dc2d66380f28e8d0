using System.IO;
using System.Linq;

namespace MiteRia.StorageControl
{
    /// <summary>
    /// Resolves file names against one directory.
    /// </summary>
    public abstract class StorageProvider : IStorageProvider
    {
        protected StorageProvider(string _directory)
        {
            Directory = _directory;
        }

        public string Directory { get; }

        public FileStream GetStream(string _fileName, FileMode _mode)
        {
            return new FileStream(GetFileFullPath(_fileName), _mode);
        }

        public string GetFileFullPath(string _fileName)
        {
            return Path.Combine(Directory, _fileName);
        }

        /// <summary>
        /// Returns the first file of the directory that matches the pattern, or null when none does.
        /// </summary>
        public string GetFileFullPathFromPattern(string _filePattern)
        {
            return System.IO.Directory.Exists(Directory)
                ? System.IO.Directory.GetFiles(Directory, _filePattern).OrderBy(file => file).FirstOrDefault()
                : null;
        }
    }

    /// <summary>
    /// Storage the service writes to (logs, models, statistics); its directory is created when missing.
    /// </summary>
    public class MutableStorageProvider : StorageProvider
    {
        public MutableStorageProvider(string _directory) : base(_directory)
        {
            System.IO.Directory.CreateDirectory(_directory);
        }
    }

    /// <summary>
    /// Read-only storage of installed files; the name tells which installed directory it is.
    /// </summary>
    public class ImmutableStorageProvider : StorageProvider
    {
        public ImmutableStorageProvider(string _directory, string _name) : base(_directory)
        {
            Name = _name;
        }

        public string Name { get; }
    }
}
