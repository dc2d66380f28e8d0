namespace MiteRia.Logger.LoggerSettings
{
    /// <summary>
    /// Turns the registry's serviceLog level and component mask into logger settings.
    /// </summary>
    public static class LoggerSettingsFactory
    {
        /// <summary>
        /// Level used when the registry has no serviceLog value (-1) or one out of range.
        /// </summary>
        public const int DefaultLogLevel = AudioServiceLogger.InfoLevel;

        public static ServiceLoggerSettings CreateLoggerSetting(int _logLevel, ServiceLogComponentsMask _componentsMask)
        {
            if (_logLevel < 0 || _logLevel > AudioServiceLogger.VerboseLevel)
            {
                _logLevel = DefaultLogLevel;
            }

            return new ServiceLoggerSettings(_logLevel, _componentsMask);
        }
    }
}
