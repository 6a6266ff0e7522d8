/*
 * Wraps a FileStream together with a location string and a counting flag. Each construction raises
 * an attempt count read through GetAttempts and written through SetAttemps. Dispose follows the
 * standard dispose pattern.
 */
using System.IO;

namespace Belverel.DataSync.Engine
{
    internal sealed partial class ReaderCloser : System.IDisposable
    {
        private readonly FileStream _stream;

        private int _count;

        private readonly string _location;

        private readonly bool _countWriters;

        private bool _disposed;

        public ReaderCloser(FileStream fileStream, string location, bool countReader)
        {
            _stream = fileStream;
            _location = location;
            // The countReader argument is stored in _countWriters.
            _countWriters = countReader;
            var attempt = GetAttempts();
            SetAttemps(attempt + 1);
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to run any finalizer, because Dispose(true) has already done
            // the cleanup.
            System.GC.SuppressFinalize(this);
        }
    }
}
