/*
 * Signals CSV reading errors, carrying only a message text.
 */
using System;

namespace Belverel.DataSync.Providers.Csv
{
    public class CSVReaderException : ApplicationException
    {
        public CSVReaderException(string message) : base(message)
        {

        }
    }
}
