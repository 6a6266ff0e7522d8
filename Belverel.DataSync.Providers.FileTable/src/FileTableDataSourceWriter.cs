/*
 * Writes changes to a file in two steps: a format-specific writer applies the add, update and
 * delete lists, and then the provider uploads the file for the reader. Only Execute is supported;
 * the per-list methods throw. Each instance is good for one Execute, because afterwards its
 * references are cleared.
 */
using System.Collections.Generic;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable
{
    class FileTableDataSourceWriter : IDataSourceWriter
    {
        private IDataSourceWriter FileWriter { get; set; }

        private ITableReader Reader { get; set; }

        private ITableFileProvider Provider { get; set; }

        public DataCompare DataCompare { get; set; }
        public DataSchema SchemaMap { get; set; }
        public ProjectAutomationBase Automation { get; set; }

        public FileTableDataSourceWriter(ITableReader reader, ITableFileProvider provider, IDataSourceWriter fileWriter )
        {
            this.Reader = reader;
            this.Provider = provider;
            this.FileWriter = fileWriter;
            // The schema map is taken from the reader once, at construction.
            this.SchemaMap = reader.SchemaMap;
        }

        /// <summary>
        /// Items can only be written through Execute, which uploads the file afterwards.
        /// </summary>
        public void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new System.NotSupportedException();
        }

        public void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new System.NotSupportedException();
        }

        public void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            throw new System.NotSupportedException();
        }

        public void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            try
            {
                // Allow the writer it's own execution model.
                this.FileWriter.Execute(addItems, updateItems, deleteItems, reader, status);

                // Upload the file.
                this.Provider.UploadFile(this.Reader);
            }
            finally
            {
                // References are cleared even on failure, so the instance cannot be run again
                // after Execute.
                this.FileWriter = null;
                this.Reader = null;
                this.Provider = null;
            }
        }
    }
}
