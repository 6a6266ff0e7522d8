/*
 * Walks the rows of a DataTableStore by position and hands back a newly built DataTableStoreRow
 * for the current position each time Current is read. The only state is the store reference and an
 * index that starts at -1, so MoveNext must be called before the first read. Reset puts the index
 * back to -1, and Dispose drops the store reference.
 */
namespace Belverel.DataSync
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using Belverel.DataSync.Interfaces;

    using Belverel.DataSync.Engine;

    public class DataTableStoreRowCollectionEnumerator : IEnumerator<DataTableStoreRow>
    {
        private DataTableStore dataTableStore;
        private bool disposedValue;
        private int currentIndex = -1;


        public DataTableStoreRowCollectionEnumerator(DataTableStore store)
        {
            this.dataTableStore = store;
        }

        object IEnumerator.Current
        {
            get { return this.Current; }
        }

        public DataTableStoreRow Current
        {
            get
            {
                // Each read builds a new row object bound to the store at the current index, so
                // two reads at the same position give two distinct objects.
                var item = new DataTableStoreRow(this.dataTableStore) { RowIndex = this.currentIndex };
                item.RegisterRow();
                return item;
            }
        }

        public bool MoveNext()
        {
            this.currentIndex++;
            return (this.currentIndex < this.dataTableStore.Rows.Count);
        }

        public void Reset()
        {
            this.currentIndex = -1;
        }

        public void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                this.dataTableStore = null;

                disposedValue = true;
            }
        }
    }
}
