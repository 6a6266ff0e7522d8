/*
 * Exception that carries a typed payload along with its message and inner exception.
 */
namespace Belverel.DataSync
{
    using System;

    public class DataSynchronisationWriterException<T> : ApplicationException
    {
        /// <summary>
        /// Set once in the constructor and exposed read-only through UserData.
        /// </summary>
        private readonly T _UserData;

        public DataSynchronisationWriterException(string message, T userData, Exception innerException) : base(message, innerException)
        {
            this._UserData = userData;
        }

        public T UserData =>
            this._UserData;
    }
}
