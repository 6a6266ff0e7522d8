using System;
using System.Collections.Generic;

namespace Belverel.DataSync.FileStore
{
    /// <summary>
    /// The type of one value column or record identifier held by the <see cref="FileStoreEngine"/>.
    /// </summary>
    public sealed class FileStoreEngineColumn
    {
        public FileStoreEngineColumn(Type dataType)
        {
            DataType = dataType;
        }

        public Type DataType { get; }
    }


    /// <summary>
    /// The record store behind a <see cref="DataTableStore"/>: each persisted record keeps its own copy of the
    /// values and identifiers, so later edits of a row object do not change what was stored.
    /// </summary>
    public sealed class FileStoreEngine : IDisposable
    {
        private List<FileStoreEngineRecordResult> _records = new List<FileStoreEngineRecordResult>();

        public List<FileStoreEngineColumn> Columns { get; } = new List<FileStoreEngineColumn>();

        public List<FileStoreEngineColumn> RecordIdentifierTypes { get; } = new List<FileStoreEngineColumn>();

        public FileStoreEngineRecords FileRecords => new FileStoreEngineRecords(this);

        public int Count
        {
            get
            {
                lock (_records) return _records.Count;
            }
        }

        public int PersistRecord(object[] data, object[] keyData)
        {
            var record = new FileStoreEngineRecordResult
            {
                Data = data == null ? null : (object[])data.Clone(),
                KeyData = keyData == null ? null : (object[])keyData.Clone()
            };
            lock (_records)
            {
                _records.Add(record);
                return _records.Count - 1;
            }
        }

        internal FileStoreEngineRecordResult Read(int index)
        {
            FileStoreEngineRecordResult record;
            lock (_records)
            {
                record = _records[index];
            }
            return new FileStoreEngineRecordResult
            {
                Data = record.Data == null ? null : (object[])record.Data.Clone(),
                KeyData = record.KeyData == null ? null : (object[])record.KeyData.Clone()
            };
        }

        public void Dispose()
        {
            _records = new List<FileStoreEngineRecordResult>();
        }

        /// <summary>
        /// Indexed read access to the persisted records.
        /// </summary>
        public struct FileStoreEngineRecords
        {
            private readonly FileStoreEngine _engine;

            internal FileStoreEngineRecords(FileStoreEngine engine)
            {
                _engine = engine;
            }

            public FileStoreEngineRecordResult this[int index] => _engine.Read(index);
        }
    }
}

namespace Belverel.DataSync
{
    using Belverel.DataSync.FileStore;

    public static class FileStoreEngineExtensions
    {
        public static FileStoreEngineColumn ToStoreEngineColumn(this System.Type dataType)
        {
            return new FileStoreEngineColumn(dataType);
        }
    }
}
