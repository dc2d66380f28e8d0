/*
 * Routes every log call of the service through one filter and one lock. The public Log methods map
 * their severity to a level from 1 (error) to 4 (verbose), and Log drops entries the current
 * settings reject. Each remaining entry goes to every subscribed provider as a one-entry list.
 * SetConfiguration pushes new settings to all providers, and a provider that subscribes later
 * first receives the current ones. Entries go to standard error while no provider is subscribed.
 */
namespace MiteRia.Logger
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using MiteRia.Logger.LoggerSettings;

    /// <summary>
    /// The service's single logger: filters each entry by level and component mask and hands it to
    /// every subscribed provider. Until a provider subscribes, entries go to the standard error
    /// stream, which stands in for the event log.
    /// </summary>
    public sealed class AudioServiceLogger : IAudioServiceLogger
    {
        /// <summary>
        /// Lower numbers are more severe. An entry passes when its level is at or below the
        /// configured level.
        /// </summary>
        public const int ErrorLevel = 1;
        public const int WarningLevel = 2;
        public const int InfoLevel = 3;
        public const int VerboseLevel = 4;

        public static AudioServiceLogger Instance { get; } = new AudioServiceLogger();

        private readonly object m_lock = new object();
        private readonly List<ILogProvider> m_providers = new List<ILogProvider>();
        /// <summary>
        /// -1 is out of range, so the factory substitutes the info level. Until SetConfiguration
        /// runs, errors, warnings and info pass for every component and verbose entries are
        /// dropped.
        /// </summary>
        private ServiceLoggerSettings m_settings = LoggerSettingsFactory.CreateLoggerSetting(-1, ServiceLogComponentsMask.All);

        public void SubscribeProvider(ILogProvider _logger)
        {
            lock (m_lock)
            {
                // Settings are handed over before the provider joins the list, under the same lock
                // Log takes, so the provider has them before its first entry arrives.
                _logger.SetLoggingSettings(m_settings);
                m_providers.Add(_logger);
            }
        }

        /// <summary>
        /// Entries are delivered one at a time as soon as they are logged, with no waiting.
        /// </summary>
        public int GetBufferSize() => 1;

        public TimeSpan GetBufferTimeoutInMs() => TimeSpan.Zero;

        public void SetConfiguration(ServiceLoggerSettings _settings)
        {
            lock (m_lock)
            {
                m_settings = _settings;
                m_providers.ForEach(provider => provider.SetLoggingSettings(_settings));
            }
        }

        /// <summary>
        /// Reads the current settings reference without taking the lock.
        /// </summary>
        public int GetLogLevel() => m_settings.LogLevel;

        public void LogVerboseMessage(string _message, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
            [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLineNumber = -1)
            => Log(_message, VerboseLevel, _componentMask, callerFile, callerName, callerLineNumber);

        public void LogInfoMessage(string _message, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
            [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLineNumber = -1)
            => Log(_message, InfoLevel, _componentMask, callerFile, callerName, callerLineNumber);

        public void LogWarningMessage(string _message, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
            [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLineNumber = -1)
            => Log(_message, WarningLevel, _componentMask, callerFile, callerName, callerLineNumber);

        public void LogErrorMessage(string _message, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
            [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLineNumber = -1)
            => Log(_message, ErrorLevel, _componentMask, callerFile, callerName, callerLineNumber);

        public void LogMessage(string _message, EventLogEntryType _type = EventLogEntryType.Error, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
            [CallerFilePath] string _callerFile = "", [CallerMemberName] string _callerName = "", [CallerLineNumber] int _callerLineNumber = -1)
            => Log(_message, ToLevel(_type), _componentMask, _callerFile, _callerName, _callerLineNumber);

        /// <summary>
        /// The raw level is passed through unchecked: 0 passes any configured level, and a value
        /// above the configured level is dropped. With no caller data, the entry starts with an
        /// empty [] caller.
        /// </summary>
        public void LogMessage(string _message, int _type, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService)
            => Log(_message, _type, _componentMask, "", "", -1);

        /// <summary>
        /// Logs start and finish entries around _func at one level. If _func throws, the exception
        /// propagates and no finished entry is written.
        /// </summary>
        public T LogAndInvoke<T>(Func<T> _func, string _className, EventLogEntryType _logLevel = EventLogEntryType.Information,
            ServiceLogComponentsMask _mase = ServiceLogComponentsMask.AudioService, [CallerMemberName] string _name = "")
        {
            Log($"{_className}.{_name} started.", ToLevel(_logLevel), _mase, "", _name, -1);
            T result = _func();
            Log($"{_className}.{_name} finished.", ToLevel(_logLevel), _mase, "", _name, -1);
            return result;
        }

        /// <summary>
        /// Error and FailureAudit map to 1, Warning to 2, and every other type, Information and
        /// SuccessAudit included, to 3. No entry type reaches the verbose level.
        /// </summary>
        private static int ToLevel(EventLogEntryType _type)
        {
            switch (_type)
            {
                case EventLogEntryType.Error:
                case EventLogEntryType.FailureAudit:
                    return ErrorLevel;
                case EventLogEntryType.Warning:
                    return WarningLevel;
                default:
                    return InfoLevel;
            }
        }

        private void Log(string _message, int _level, ServiceLogComponentsMask _componentMask, string _callerFile, string _callerName, int _callerLineNumber)
        {
            // Filtering happens before the lock, against whichever settings object is current. The
            // component test needs at least one bit shared with the configured mask.
            if (!m_settings.IsLogged(_level, _componentMask))
            {
                return;
            }

            // With a line number the caller reads, e.g., "Foo.cs:42 Bar" with the directory
            // stripped. The negative line used by LogMessage(int) and LogAndInvoke leaves only the
            // member name.
            string caller = _callerLineNumber < 0 ? _callerName : $"{Path.GetFileName(_callerFile)}:{_callerLineNumber} {_callerName}";
            var entry = new LogEntry($"[{caller}] {_message}", _level, _componentMask);
            lock (m_lock)
            {
                // The check and the write share the lock, so the choice between standard error and
                // providers matches the provider list at that moment.
                if (m_providers.Count == 0)
                {
                    // Uses LogEntry.ToString: time, level number, component mask, then the
                    // message.
                    Console.Error.WriteLine(entry);
                    return;
                }

                var entries = new List<ILogEntry> { entry };
                m_providers.ForEach(provider => provider.LogEntries(entries));
            }
        }

        private sealed class LogEntry : ILogEntry
        {
            public LogEntry(string _message, int _logLevel, ServiceLogComponentsMask _componentMask)
            {
                Message = _message;
                LogLevel = _logLevel;
                ComponentMask = _componentMask;
                // Local time at creation, so the timestamp marks when the entry passed the filter,
                // not when a provider writes it.
                LogTime = DateTime.Now;
            }

            public string Message { get; }
            public int LogLevel { get; }
            public ServiceLogComponentsMask ComponentMask { get; }
            public DateTime LogTime { get; }

            public override string ToString() => $"{LogTime:yyyy-MM-dd HH:mm:ss.fff} {LogLevel} {ComponentMask}: {Message}";
        }
    }
}
