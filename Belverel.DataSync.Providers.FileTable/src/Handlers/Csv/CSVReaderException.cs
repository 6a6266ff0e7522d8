/*
 * Exception derived from ApplicationException that only passes its message string to the base
 * class.
 */
using System;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Csv
{
    public class CSVReaderException : ApplicationException
    {
        public CSVReaderException(string message) : base(message)
        {
        }
    }
}
