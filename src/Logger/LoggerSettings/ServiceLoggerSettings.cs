namespace MiteRia.Logger.LoggerSettings
{
    /// <summary>
    /// Level and component mask that a log entry must pass to be written.
    /// </summary>
    public class ServiceLoggerSettings
    {
        public ServiceLoggerSettings(int _logLevel, ServiceLogComponentsMask _componentsMask)
        {
            LogLevel = _logLevel;
            ComponentsMask = _componentsMask;
        }

        /// <summary>
        /// Entries with a level above this one are dropped (1 error, 2 warning, 3 info, 4 verbose).
        /// </summary>
        public int LogLevel { get; }

        public ServiceLogComponentsMask ComponentsMask { get; }

        public bool IsLogged(int _logLevel, ServiceLogComponentsMask _componentMask)
        {
            return _logLevel <= LogLevel && (ComponentsMask & _componentMask) != 0;
        }
    }
}
