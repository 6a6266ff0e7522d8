using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.UI.TypeEditors;
using Belverel.DataSync.Providers.WebStore.TypeConverters;

namespace Belverel.DataSync.Providers.WebStore
{
    /// <summary>
    /// Property grid view over a list connection saved in the connection library; every property
    /// reads and writes straight through to the wrapped reader.
    /// </summary>
    public class WebStoreDataSourceReaderWithRegistry : DataReaderRegistryView<WebStoreDataSourceReader>
    {
        public WebStoreDataSourceReaderWithRegistry(WebStoreDataSourceReader reader) : base(reader)
        {
        }

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get => _reader.RegistryKey;
            set => _reader.RegistryKey = value;
        }

        [Description("Belverel Web API Service URL")]
        [Category("Connection")]
        [ReadOnly(true)]
        public string Url
        {
            get => _reader.Url;
            set => _reader.Url = value;
        }

        [Description("Belverel List Name")]
        [Category("Connection")]
        [TypeConverter(typeof(ListTypeConverter))]
        public string ListName
        {
            get => _reader.ListName;
            set => _reader.ListName = value;
        }

        // The list names ListName's ListTypeConverter offers, as ConnectionProperties gives them.
        internal List<string> GetSchemaTables() => _reader.GetSchemaTables();

        [Description("Include System Columns in Schema")]
        [Category("Options")]
        public bool IncludeSystem
        {
            get => _reader.IncludeSystem;
            set => _reader.IncludeSystem = value;
        }

        [Description("Maximum items in a Batch")]
        [Category("Settings")]
        public int ReadBatchSize
        {
            get => _reader.ReadBatchSize;
            set => _reader.ReadBatchSize = value;
        }

        [Description("Maximum items in a Batch")]
        [Category("Settings")]
        public int UpdateBatchSize
        {
            get => _reader.UpdateBatchSize;
            set => _reader.UpdateBatchSize = value;
        }

        [Category("Settings")]
        [Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling
        {
            get => _reader.DateTimeHandling;
            set => _reader.DateTimeHandling = value;
        }

        [Description("Filter Returned Items")]
        [Category("Settings")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Filter
        {
            get => _reader.Filter;
            set => _reader.Filter = value;
        }

        [Description("Order Returned Items")]
        [Category("Settings")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Sort
        {
            get => _reader.Sort;
            set => _reader.Sort = value;
        }

        [Description("List primary Key field for Updates")]
        [Category("Connection")]
        [ReadOnly(true)]
        public string UpdateKeyColumn
        {
            get => _reader.UpdateKeyColumn;
            set => _reader.UpdateKeyColumn = value;
        }

        [Description("Enable HTTP Request Tracing")]
        [Category("Debug")]
        public bool TraceEnabled
        {
            get => _reader.TraceEnabled;
            set => _reader.TraceEnabled = value;
        }
    }
}
