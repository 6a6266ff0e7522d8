/*
 * Application exception carrying a message, an inner exception and a caller-supplied value of any
 * type, exposed read-only as UserData.
 */
using System;

namespace Belverel.DataSync
{
    public class DataSynchronisationWriterException<T> : ApplicationException
    {
        public T UserData { get; }

        public DataSynchronisationWriterException(string message, T userData, Exception innerException) : base(message, innerException)
        {
            UserData = userData;
        }
    }
}
