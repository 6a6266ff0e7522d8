/*
 * Exception that carries only a message and adds no data.
 */
using System;

namespace Belverel.DataSync
{
    public class NotCompatibleProviderException : Exception
    {
        public NotCompatibleProviderException(string message) : base(message)
        {
        }
    }
}
