/*
 * Holds a SeqReader, a 4-byte scratch buffer, and the reader's Encoding captured at construction;
 * a later reassignment of the reader's Encoding is not seen here.
 */
using System.Text;

namespace Belverel.DataSync.Engine
{
    internal sealed class SeqEncoding
    {
        private readonly SeqReader _fileStream;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileStream"></param>
        public SeqEncoding(SeqReader fileStream)
        {
            _fileStream = fileStream;
            _encoding = fileStream.Encoding;
        }

        private readonly byte[] _buffer = new byte[4];

        private readonly Encoding _encoding;
    }
}
