/*
 * Exception type with only a message, offering no constructor for an inner exception.
 */
using System;

namespace MiteRia.DataTypes.Exceptions
{
    public class ConfigurationNotSupportedException : Exception
    {
        public ConfigurationNotSupportedException() : base() { }
        public ConfigurationNotSupportedException(string message) : base(message) { }
    }
}
