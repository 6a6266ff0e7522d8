/*
 * Base class for writers that push compared rows into a destination. Subclasses implement the add,
 * update, delete and combined Execute operations. They can use the shared helpers, which walk a
 * compare item's columns through a DataSchemaMapping, skip columns that do not map to the
 * destination or are read-only, and either pass each remaining value to a callback or collect it
 * into a dictionary keyed by destination column name. The add helpers read the source row's before
 * values; the update helpers read the row's after values.
 */
namespace Belverel.DataSync
{
    using System;
    using System.Collections.Generic;

    using Belverel.DataSync.Engine;
    using Belverel.DataSync.Interfaces;

    public abstract class DataWriterProviderBase : IDataSourceWriter
    {
        /// <summary>
        /// The compare, schema map and automation are plain properties with no initial values, so
        /// they stay null until whoever drives the writer sets them.
        /// </summary>
        private DataCompare dataCompareField;

        /// <summary>
        /// Represents a schema map for an execution on <see cref="DataCompare"/>
        /// </summary>
        private DataSchema schemaField;
        private ProjectAutomationBase automationField;

        /// <summary>
        /// Each of the three item operations receives one batch of compare items together with the
        /// status object.
        /// </summary>
        public abstract void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status);

        public abstract void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status);

        public abstract void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status);

        /// <summary>
        /// Executes the specified add items.
        /// </summary>
        /// <param name="addItems">The add items.</param>
        /// <param name="updateItems">The update items.</param>
        /// <param name="deleteItems">The delete items.</param>
        /// <param name="reader">The reader.</param>
        public abstract void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status);

        /// <summary>
        /// The the <see cref="DataCompare"/> that is being synchronized.
        /// </summary>
        /// <value>The data compare.</value>
        public DataCompare DataCompare
        {
            get
            {
                return this.dataCompareField;
            }
            set
            {
                this.dataCompareField = value;
            }
        }

        /// <summary>
        /// Represents a schema map for an execution on <see cref="DataCompare"/>
        /// </summary>
        /// <value>The schema map.</value>
        public DataSchema SchemaMap
        {
            get
            {
                return this.schemaField;
            }
            set
            {
                this.schemaField = value;
            }
        }

        /// <summary>
        /// Represents the Project Automation if this job runs under a workflow.
        /// </summary>
        /// <value>The automation.</value>
        public ProjectAutomationBase Automation
        {
            get
            {
                return this.automationField;
            }
            set
            {
                this.automationField = value;
            }
        }

        /// <summary>
        /// Clears the synchronized status.
        /// </summary>
        /// <param name="items">DataCompareItem items.</param>
        protected void ClearSyncStatus(IEnumerable<DataCompareItem> items)
        {
            // Sets Sync to false on every item in place; an empty sequence changes nothing.
            foreach (var item in items)
            {
                item.Sync = false;
            }
        }

        /// <summary>
        /// Clears the synchronized status.
        /// </summary>
        /// <param name="item">The item.</param>
        protected void ClearSyncStatus(DataCompareItem item)
        {
            item.Sync = false;
        }

        /// <summary>
        /// Calls setValue once for each writable source column that maps to the destination,
        /// passing the column, its destination name and its before value. Columns are visited in
        /// SourceRow order, and setValue is never called for a row that has no such columns.
        /// </summary>
        protected void ProcessAddItem(DataSchemaMapping mapping, DataCompareItem item, Action<DataCompareColumnItem, string, object> setValue)
        {
            foreach (var cci in item.SourceRow)
            {
                if (mapping.ColumnMapsToDestination(cci))
                {
                    var destinationKeyName = mapping.MapColumnToDestination(cci);

                    // Read-only source columns are skipped even when they are mapped, so this
                    // helper never passes them to setValue.
                    if (!cci.ReadOnly)
                    {
                        setValue(cci, destinationKeyName, cci.BeforeColumnValue);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same walk as the DataCompareItem overload, for the invariant item type.
        /// </summary>
        protected void ProcessAddItem(DataSchemaMapping mapping, DataCompareItemInvariant item, Action<DataCompareColumnItem, string, object> setValue)
        {
            foreach (var cci in item.SourceRow)
            {
                if (mapping.ColumnMapsToDestination(cci))
                {
                    var destinationKeyName = mapping.MapColumnToDestination(cci);

                    if (!cci.ReadOnly)
                    {
                        setValue(cci, destinationKeyName, cci.BeforeColumnValue);
                    }
                }
            }
        }


        /// <summary>
        /// Builds the insert values for one item, mapping each destination column name to its
        /// before value. Keys ignore case, so if two source columns map to names such as Name and
        /// NAME, the later column's value replaces the earlier one and the dictionary holds a
        /// single entry.
        /// </summary>
        protected Dictionary<string, object> AddItemToDictionary(DataSchemaMapping mapping, DataCompareItem item)
        {
            var updates = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (var cci in item.SourceRow)
            {
                if (mapping.ColumnMapsToDestination(cci))
                {
                    var destinationKeyName = mapping.MapColumnToDestination(cci);

                    if (!cci.ReadOnly)
                    {
                        updates[destinationKeyName] = cci.BeforeColumnValue;
                    }
                }
            }

            return updates;
        }


        /// <summary>
        /// Same as the DataCompareItem overload, for the invariant item type, with the same
        /// case-insensitive keys where the last value wins.
        /// </summary>
        protected Dictionary<string, object> AddItemToDictionary(DataSchemaMapping mapping, DataCompareItemInvariant item)
        {
            var updates = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (var cci in item.SourceRow)
            {
                if (mapping.ColumnMapsToDestination(cci))
                {
                    var destinationKeyName = mapping.MapColumnToDestination(cci);

                    if (!cci.ReadOnly)
                    {
                        updates[destinationKeyName] = cci.BeforeColumnValue;
                    }
                }
            }

            return updates;
        }

        /// <summary>
        /// Update counterpart of ProcessAddItem: it walks item.Row instead of SourceRow and passes
        /// each column's after value instead of its before value.
        /// </summary>
        protected void ProcessUpdateItem(DataSchemaMapping mapping, DataCompareItem item, Action<DataCompareColumnItem, string, object> setValue)
        {
            foreach (var cci in item.Row)
            {
                if (mapping.ColumnMapsToDestination(cci))
                {
                    var destinationKeyName = mapping.MapColumnToDestination(cci);

                    if (!cci.ReadOnly)
                    {
                        setValue(cci, destinationKeyName, cci.AfterColumnValue);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same walk as the DataCompareItem overload, for the invariant item type.
        /// </summary>
        protected void ProcessUpdateItem(DataSchemaMapping mapping, DataCompareItemInvariant item, Action<DataCompareColumnItem, string, object> setValue)
        {
            foreach (var cci in item.Row)
            {
                if (mapping.ColumnMapsToDestination(cci))
                {
                    var destinationKeyName = mapping.MapColumnToDestination(cci);

                    if (!cci.ReadOnly)
                    {
                        setValue(cci, destinationKeyName, cci.AfterColumnValue);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the update values for one item from item.Row's after values. It uses the same
        /// mapping, read-only skip and case-insensitive keys as AddItemToDictionary, so a later
        /// column that maps to an equal name overwrites the earlier value.
        /// </summary>
        protected Dictionary<string, object> UpdateItemToDictionary(DataSchemaMapping mapping, DataCompareItem item)
        {
            var updates = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (var cci in item.Row)
            {
                if (mapping.ColumnMapsToDestination(cci))
                {
                    var destinationKeyName = mapping.MapColumnToDestination(cci);

                    if (!cci.ReadOnly)
                    {
                        updates[destinationKeyName] = cci.AfterColumnValue;
                    }
                }
            }

            return updates;
        }


        /// <summary>
        /// Invariant-item form of UpdateItemToDictionary, following identical rules.
        /// </summary>
        protected Dictionary<string, object> UpdateItemToDictionary(DataSchemaMapping mapping, DataCompareItemInvariant item)
        {
            var updates = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            foreach (var cci in item.Row)
            {
                if (mapping.ColumnMapsToDestination(cci))
                {
                    var destinationKeyName = mapping.MapColumnToDestination(cci);

                    if (!cci.ReadOnly)
                    {
                        updates[destinationKeyName] = cci.AfterColumnValue;
                    }
                }
            }

            return updates;
        }
    }
}
