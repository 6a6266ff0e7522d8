/*
 * Holds the per-reader state of a disposable sequential reader. This covers fixed-size scratch
 * buffers for each primitive width, lists of offsets, columns and parameters, the current row, and
 * links to a ReaderCloser and a SeqEncoding. The constructor sets the encoding to UTF-16
 * little-endian, takes the data start position from the shared Globals singleton, and then builds
 * the SeqEncoding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Belverel.DataSync.FileStore;

namespace Belverel.DataSync.Engine
{
    internal sealed partial class SeqReader : IDisposable
    {
        private readonly object _startOfDataLocker = new object();

        private int _bufferStartHead = -1;

        private long _unbufferedTell;

        private FileStoreEngineRecordResult _currentRow;

        private ReaderCloser _readerCloser;

        private SeqEncoding _seqEncoding;

        private List<long> _offsets;

        private List<SeqColumnTypeDescriptor> _columns;

        private List<SeqColumnTypeDescriptor> _parameters;

        private Encoding _encoding;

        private bool _disposed;

        private byte[] _intBuf = new byte[4];

        private byte[] _uintBuf = new byte[4];

        private byte[] _lengthBuf = new byte[4];

        private byte[] _headerBuf = new byte[4];

        private byte[] _int16Buffer = new byte[2];

        private byte[] _singleBuf = new byte[4];

        private byte[] _int64Buffer = new byte[8];

        private byte[] _dateTimeSp1Buf = new byte[12];

        private byte[] _dateTimeSp2Buf = new byte[16];

        private byte[] _dateTimeOffsetBuf = new byte[24];

        private byte[] _decimalBuf = new byte[32];

        private byte[] _guidBuf = new byte[64];

        /// <summary>
        /// An 8192-byte block buffer created once per reader and reused.
        /// </summary>
        private byte[] _bufferDataBuffer = new byte[8192];

        public SeqReader()
        {
            Encoding = new System.Text.UnicodeEncoding();
            Offsets = new List<long>();
            Columns = new List<SeqColumnTypeDescriptor>();
            Parameters = new List<SeqColumnTypeDescriptor>();
            // Reads from the shared Globals singleton, so every new reader depends on its state
            // when it is constructed.
            StartOfData = Globals.Current.GetFileStreamStart();
            // Must come after Encoding is set, because the SeqEncoding constructor copies this
            // reader's Encoding; moving it earlier would capture the previous value.
            SeqEncoding = new SeqEncoding(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
