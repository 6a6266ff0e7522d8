/*
 * Defines a serializable exception type derived from SystemException. Its three constructors
 * simply pass an optional message and inner exception to the base class.
 */
using System;

namespace Belverel.Console.Library
{
    [Serializable()]
    public class ProjectSynchronisationExecutionException : SystemException
    {
        public ProjectSynchronisationExecutionException() : base() { }
        public ProjectSynchronisationExecutionException(string message) : base(message) { }
        public ProjectSynchronisationExecutionException(string message, System.Exception exception) : base(message, exception) { }
    }
}
