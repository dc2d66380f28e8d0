/*
 * Resolves file names or patterns to full paths and opens FileStreams by FileMode.
 */
using System.IO;

namespace MiteRia.StorageControl
{
    public interface IStorageProvider
    {
        FileStream GetStream(string _fileName, FileMode _mode);

        string GetFileFullPath(string _fileName);

        string GetFileFullPathFromPattern(string _filePattern);
    }
}
