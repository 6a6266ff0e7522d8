/*
 * Serializable exception derived from SystemException, with the usual empty, message, and
 * message-with-inner-exception constructors.
 */
using System;

namespace Belverel.Console.Library
{
    [Serializable]
    public class StepExecutionException : SystemException
    {
        public StepExecutionException()
        { }

        public StepExecutionException(string message)
            : base(message)
        {}
       
        public StepExecutionException(string message, Exception exception)
            : base(message, exception)
        {}       
    }
}
