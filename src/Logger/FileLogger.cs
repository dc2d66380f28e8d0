/*
 * Writes each batch of entries as text lines to one log file in the mutable storage directory,
 * filtering them again with its own copy of the logger settings.
 */
namespace MiteRia.Logger
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using MiteRia.Logger.LoggerSettings;
    using MiteRia.StorageControl;

    /// <summary>
    /// Appends log entries to MiteRia.log in the mutable storage directory.
    /// </summary>
    public class FileLogger : ILogProvider
    {
        private const string m_logFileName = "MiteRia.log";
        private readonly string m_logFilePath;
        private ServiceLoggerSettings m_settings;

        public FileLogger(MutableStorageProvider _storageProvider)
        {
            m_logFilePath = _storageProvider.GetFileFullPath(m_logFileName);
        }

        public void LogEntries(List<ILogEntry> _entries)
        {
            // The file is opened in append mode for each batch, created if missing, and closed
            // once the batch is written.
            using (var writer = new StreamWriter(m_logFilePath, true))
            {
                foreach (var entry in _entries)
                {
                    // Every entry is written until settings arrive.
                    if (m_settings == null || m_settings.IsLogged(entry.LogLevel, entry.ComponentMask))
                    {
                        writer.WriteLine($"{entry.LogTime:yyyy-MM-dd HH:mm:ss.fff} {entry.LogLevel} {entry.ComponentMask}: {entry.Message}");
                    }
                }
            }
        }

        public void SetLoggingSettings(ServiceLoggerSettings _settings)
        {
            m_settings = _settings;
        }

        /// <summary>
        /// Empty until the first batch has created the file.
        /// </summary>
        public string GetLogFileName() => File.Exists(m_logFilePath) ? m_logFilePath : string.Empty;
    }
}
