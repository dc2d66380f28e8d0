/*
 * Exception type with an empty constructor or one that takes a message, and no extra fields.
 */
using System;

namespace MiteRia.DataTypes.Exceptions
{
    public class StreamNotExistedException : Exception
    {
        public StreamNotExistedException() : base() { }

        public StreamNotExistedException(string _message) : base(_message) { }
    }
}
