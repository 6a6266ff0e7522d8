/*
 * Exception type that carries only a message, with no data of its own.
 */
using System;


namespace Belverel.DataSync.Engine
{
    public class InvalidLookupException : Exception
    {
        public InvalidLookupException(string message) : base(message)
        {

        }
    }

}
