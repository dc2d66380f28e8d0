/*
 * Reads a whole file into a byte array. A failure is either rethrown as a new Exception whose
 * message carries the path and the original error, or, when _throwException is false, logged as a
 * warning with null returned.
 */
using System;
using System.IO;
using MiteRia.Logger;

namespace MiteRia.Misc
{
    public static class DataReader
    {
        public static byte[] ReadDataFromFile(string _path, bool _throwException = true)
        {
            try
            {
                // A missing or inaccessible file is raised here so that it takes the same catch
                // path as read failures.
                if (!File.Exists(_path))
                    throw new Exception("Ivalid path or insufficient access permissions");

                return File.ReadAllBytes(_path);
            }
            catch (Exception e)
            {
                var message = "Failed to read data from path: " + _path + "./n " + e;
                if (_throwException)
                {
                    throw new Exception(message);
                }
                else
                {
                    AudioServiceLogger.Instance.LogWarningMessage(message, ServiceLogComponentsMask.AudioService);
                    return null;
                }
            }
        }
    }
}
