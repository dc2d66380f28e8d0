/*
 * Exception raised when startup conditions fail, with the three usual constructors that forward
 * the message and inner exception to Exception.
 */
using System;

namespace MiteRia.DataTypes.Exceptions
{
    public class StartupConditionsNotSatisfiedException : Exception
    {
        public StartupConditionsNotSatisfiedException()
        {
        }

        public StartupConditionsNotSatisfiedException(string _message) : base(_message)
        {
        }
        public StartupConditionsNotSatisfiedException(string _message, Exception _inner) : base (_message, _inner)
        {
        }
    }
}
