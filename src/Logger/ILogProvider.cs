namespace MiteRia.Logger
{
    using System;
    using System.Collections.Generic;
    using MiteRia.Logger.LoggerSettings;

    /// <summary>
    /// Interface for every log provider classes.
    /// </summary>
    public interface ILogProvider
    {
        /// <summary>
        /// Sends the whole collection of log entries to logger provider.
        /// </summary>
        /// <param name="_entries">Log entries to log</param>
        void LogEntries(List<ILogEntry> _entries);

        /// <summary>
        /// Sets logging settings.
        /// </summary>
        /// <param name="_settings">Object with the requested logging settings (level, mask, etc.)</param>
        void SetLoggingSettings(ServiceLoggerSettings _settings);

        /// <summary>
        /// Gets the current name of token file, in case it returns string.Empty it means no log file is opened
        /// </summary>
        /// <returns>Name of the token file, string.Empty inf there is no token file opened</returns>
        string GetLogFileName();
    }
}
