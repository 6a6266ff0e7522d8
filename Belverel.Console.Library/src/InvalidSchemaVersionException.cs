using System;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Provides exception handling for schema version mismatch
    /// </summary>
    [Serializable]
    public class InvalidSchemaVersionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSchemaVersionException"/> class.
        /// </summary>
        public InvalidSchemaVersionException() { }

        /// <summary> 
        /// Initializes a new instance of the <see cref="InvalidSchemaVersionException"/> class.
        /// </summary> 
        /// <param name="message">The message.</param>
        public InvalidSchemaVersionException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSchemaVersionException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        public InvalidSchemaVersionException(string message, Exception exception) : base(message, exception) { }
    }
}
