/*
 * Exception type with the three standard constructors, so a caught failure can be passed on as the
 * inner exception.
 */
using System;

namespace MiteRia.DataTypes.Exceptions
{
    public class FailedToProcessOedNotificationException : Exception
    {
        public FailedToProcessOedNotificationException() : base() { }
        public FailedToProcessOedNotificationException(string message) : base(message) { }
        public FailedToProcessOedNotificationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
