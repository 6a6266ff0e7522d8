/*
 * Exception whose message is the username given to its constructor.
 */
using System;

namespace Belverel.Licensing
{
    class InvalidUserException : Exception
    {
        public InvalidUserException(string username) : base(username)
        {
        }
    }
}
