using System;
using System.Security.Cryptography;

namespace MiteRia.Misc
{
    /// <summary>
    /// MD5 digest of file contents, as lowercase hex, to tell configuration blobs apart.
    /// </summary>
    public static class Md5Helper
    {
        public static string CalculateFileMd5(byte[] _fileContent)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(_fileContent ?? new byte[0])).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
