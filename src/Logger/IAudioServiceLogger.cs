namespace MiteRia.Logger
{
    using MiteRia.Logger.LoggerSettings;
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Audio service logger interface
    /// </summary>
    public interface IAudioServiceLogger
    {
        /// <summary>
        /// Subscribe a logger provider to receive logs
        /// </summary>
        void SubscribeProvider(ILogProvider _logger);
        /// <summary>
        /// Returns the size of the log buffer. Together with GetBufferTimeoutInMs, it controls when
        /// buffered log entries are written out. The interface doesn't state the unit of the size.
        /// GetBufferTimeoutInMs returns a TimeSpan rather than a plain millisecond count, so a
        /// caller must read its value through the TimeSpan properties, for example
        /// TotalMilliseconds. The caller file, member name and line number parameters of the Log
        /// methods are filled in by the compiler at each call site. For that reason callers should
        /// leave them out rather than pass values. A line number of minus one marks a call where
        /// the compiler did not fill the value in. The LogMessage overload that takes an integer
        /// type has no caller information parameters. Its integer is compared with the level from
        /// GetLogLevel, whose meaning isn't given here. LogAndInvoke runs the given function and
        /// returns its result unchanged. Its log level defaults to Information, whereas LogMessage
        /// defaults to Error.
        /// </summary>
        int GetBufferSize();
        /// <summary>
        /// Gets the buffer timeout in milliseconds.
        /// </summary>
        TimeSpan GetBufferTimeoutInMs();
        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="_settings">The settings.</param>
        void SetConfiguration(ServiceLoggerSettings _settings);
        /// <summary>
        /// Gets the log level.
        /// </summary>
        int GetLogLevel();
        /// <summary>
        /// Logs the verbose message.
        /// </summary>
        /// <param name="_message">The message.</param>
        /// <param name="_componentMask">The component mask.</param>
        /// <param name="callerFile">The caller file.</param>
        /// <param name="callerName">Name of the caller.</param>
        /// <param name="callerLineNumber">The caller line number.</param>
        void LogVerboseMessage(string _message, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
                [CallerFilePath] string callerFile = "",
                [CallerMemberName] string callerName = "",
                [CallerLineNumber] int callerLineNumber = -1);
        /// <summary>
        /// Logs the information message.
        /// </summary>
        /// <param name="_message">The message.</param>
        /// <param name="_componentMask">The component mask.</param>
        /// <param name="callerFile">The caller file.</param>
        /// <param name="callerName">Name of the caller.</param>
        /// <param name="callerLineNumber">The caller line number.</param>
        void LogInfoMessage(string _message, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
               [CallerFilePath] string callerFile = "",
               [CallerMemberName] string callerName = "",
               [CallerLineNumber] int callerLineNumber = -1);
        /// <summary>
        /// Logs the warning message.
        /// </summary>
        /// <param name="_message">The message.</param>
        /// <param name="_componentMask">The component mask.</param>
        /// <param name="callerFile">The caller file.</param>
        /// <param name="callerName">Name of the caller.</param>
        /// <param name="callerLineNumber">The caller line number.</param>
        void LogWarningMessage(string _message, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
                [CallerFilePath] string callerFile = "",
                [CallerMemberName] string callerName = "",
                [CallerLineNumber] int callerLineNumber = -1);
        /// <summary>
        /// Logs the error message.
        /// </summary>
        /// <param name="_message">The message.</param>
        /// <param name="_componentMask">The component mask.</param>
        /// <param name="callerFile">The caller file.</param>
        /// <param name="callerName">Name of the caller.</param>
        /// <param name="callerLineNumber">The caller line number.</param>
        void LogErrorMessage(string _message, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
                [CallerFilePath] string callerFile = "",
                [CallerMemberName] string callerName = "",
                [CallerLineNumber] int callerLineNumber = -1);
        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="_message">The message.</param>
        /// <param name="_type">The type.</param>
        /// <param name="_componentMask">The component mask.</param>
        /// <param name="_callerFile">The caller file.</param>
        /// <param name="_callerName">Name of the caller.</param>
        /// <param name="_callerLineNumber">The caller line number.</param>
        void LogMessage(string _message, EventLogEntryType _type = EventLogEntryType.Error, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService,
            [CallerFilePath] string _callerFile = "",
            [CallerMemberName] string _callerName = "",
            [CallerLineNumber] int _callerLineNumber = -1);
        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="_message">The message.</param>
        /// <param name="_type">The type.</param>
        /// <param name="_componentMask">The component mask.</param>
        void LogMessage(string _message, int _type, ServiceLogComponentsMask _componentMask = ServiceLogComponentsMask.AudioService);

        /// <summary>
        /// Logs the verbose message and invokes the given callback function.
        /// </summary>
        /// <typeparam name="T">type of object to be returned from the callback function</typeparam>
        /// <param name="_func">callback function to be invoked</param>
        /// <param name="_className">class name for which the callback function belongs to</param>
        /// <param name="_name">Name of the caller.</param>
        /// <param name="_logLevel">logging level</param>
        /// <param name="_mase">The mase.</param>
        T LogAndInvoke<T>(Func<T> _func, string _className, 
            EventLogEntryType _logLevel = EventLogEntryType.Information
            ,
            ServiceLogComponentsMask _mase = ServiceLogComponentsMask.AudioService,
            [CallerMemberName] string _name = "");
    }
}
