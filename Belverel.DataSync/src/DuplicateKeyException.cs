/*
 * Records the table, schema side and key text of a failed key insertion, wrapping the underlying
 * exception.
 */
using System;

namespace Belverel.DataSync
{
    public class DuplicateKeyException : Exception {
        public DataTableStore Table { get; set; }
        public string KeyBeingAdded { get; set; }
        public DataSchemaSide Side { get; set; }

        public DuplicateKeyException(string methodExceptionMessage, string keyBeingAdded, DataTableStore table, DataSchemaSide side, Exception innerException) 
            : base(methodExceptionMessage, innerException) {
            Table = table;
            KeyBeingAdded = keyBeingAdded;
            Side = side;
        }

        public DuplicateKeyException(string methodExceptionMessage, object keyBeingAdded, DataTableStore table, DataSchemaSide side, Exception innerException)
            : base(methodExceptionMessage, innerException) {
            Table = table;
            // A null key is stored as an empty string and any other key as its ToString() text, so
            // this constructor never leaves KeyBeingAdded null.
            KeyBeingAdded = keyBeingAdded == null ? string.Empty : keyBeingAdded.ToString();
            Side = side;
        }
    }

    /// <summary>
    /// Chooses whether a duplicate key raises an error or only a warning.
    /// </summary>
    public enum DuplicateKeyHandlingEnum {
        ThrowError,
        DisplayWarning
    }
}
