/*
 * Exceptions for a provider that cannot be used; the file-sync variant supplies its own fixed
 * message and so takes no arguments.
 */
using System;

namespace Belverel.DataSync
{
    public class NotCompatibleProviderException : Exception
    {
        public NotCompatibleProviderException(string message) : base(message)
        { }
    }
    
    public class NotCompatibleFileSyncProviderException : NotCompatibleProviderException
    {
        public NotCompatibleFileSyncProviderException() : base("This Provider is not Compatible with the FileSync Engine Provider.")
        { }
    }
}
