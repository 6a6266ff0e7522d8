namespace Belverel.DataSync
{
    using Belverel.DataSync.FileStore;
    using System.Collections.Generic;

    /// <summary>
    /// DataTableStoreCallbackInfo Class.
    /// </summary>
    public class DataTableStoreCallbackInfo
    {
        /// <summary>
        /// Gets or sets the store.
        /// </summary>
        /// <value>The store.</value>
        public DataTableStore Store { get; set; }

        /// <summary>
        /// Gets or sets the key set.
        /// </summary>
        /// <value>The key set.</value>
        public DataTableKeySet KeySet { get; set; }

        /// <summary>
        /// Gets or sets the mapping.
        /// </summary>
        /// <value>The mapping.</value>
        public DataSchemaMapping Mapping { get; set; }

        /// <summary>
        /// Gets or sets the included columns.
        /// </summary>
        /// <value>The included columns.</value>
        public IEnumerable<DataSchemaItem> IncludedColumns { get; set; }
    }
}
