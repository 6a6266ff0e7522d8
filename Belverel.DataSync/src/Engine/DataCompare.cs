/*
 * Compares two keyed tables and records rows found only in TableA (Missing), only in TableB
 * (Added), and in both with a differing compared column (Changed). Compare stores the tables,
 * schema and settings and builds column-index lists from TableA's view columns. It then runs the
 * Missing scan and the Added/Changed scan in parallel, and each scan writes only its own lists.
 * Each item keeps row indexes plus a shared DeferredDataCompareItemData whose callbacks read
 * TableA and TableB for keys, identifiers and column lists. GetChangeSets turns the three lists
 * into add, delete and update tables, so it relies on the state left by a completed Compare.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Belverel.DataSync.Helpers;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Engine
{
    /// <summary>
    /// The DataCompare class compares two tables by their key columns and
    /// produces the Added, Changed and Missing lists.
    /// Call the GetChangeSets method to build a Change Set from them.
    /// </summary>
    public class DataCompare : DataCompareBase, IDisposable
    {
        /// <summary>
        /// Set once the references are cleared, so later Dispose calls skip the clearing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Key columns by name; GetReport uses it to flag key columns in each column item.
        /// </summary>
        protected IDictionary<string, DataSchemaItem> UniqueColumns { get; private set; }
        protected List<DataSchemaItem> IncludedColumns { get; private set; }
        protected List<DataSchemaItem> IgnoredColumns { get; private set; }

        /// <summary>
        /// Only the readers are stored here; GetChangeSets later reads the source's Side and the
        /// destination's Enable flags.
        /// </summary>
        public DataCompare(IDataSourceReader srcObject, IDataSourceReader destObject)
        {
            SourceObject = srcObject;
            DestObject = destObject;
        }

        public IList<DataCompareIndex> IgnoreIndex { get; private set; }
        public IList<DataCompareIndex> CompareIndex { get; private set; }
        public IList<DataCompareIndex> SourceIndex { get; private set; }

        /// <summary>
        /// Builds the key lookup from the schema's unique columns; ToDictionary throws if two of
        /// them share a ColumnName.
        /// </summary>
        public void Compare(DataTableStore tableA, DataTableStore tableB, DataSchema schema, DataCompareSettings settings)
        {
            Compare(tableA, tableB, schema.GetUniqueColumns().ToDictionary(c => c.ColumnName), schema, settings);
        }

        public void Compare(DataTableStore tableA, DataTableStore tableB, IDictionary<string, DataSchemaItem> uniqueCols, DataSchema schema, DataCompareSettings settings)
        {
            // A null settings argument falls back to the default instance.
            Settings = settings ?? DataCompareSettings.Default;
            Schema = schema;
            TableA = tableA;
            TableB = tableB;

            // Empty string and null count as equal if the settings or either table asks for it;
            // these lines only switch the flag on, never off.
            if (TableA != null) Settings.EmptyStringAndNullAreEqual |= TableA.EmptyStringAndNullAreEqual;
            if (TableB != null) Settings.EmptyStringAndNullAreEqual |= TableB.EmptyStringAndNullAreEqual;
            // Both tables take the case rule from the settings before any key lookups or value
            // compares run.
            TableA.IgnoreCase = Settings.IgnoreCase;
            TableB.IgnoreCase = Settings.IgnoreCase;

            UniqueColumns = uniqueCols;

            // Create New Change List
            Missing = new List<DataCompareItem>();
            // All three lists are replaced on each call, so a second Compare discards earlier
            // results rather than appending to them.
            Changed = new List<DataCompareItem>();
            Added = new List<DataCompareItem>();

            // Filtered Columns
            IncludedColumns = schema.Map.FindAll(c => !c.Ignore);
            // Schema.Map is split by its Ignore flag: columns that are not ignored feed
            // CompareIndex, and ignored ones feed IgnoreIndex.
            IgnoredColumns = schema.Map.FindAll(c => c.Ignore);

            // Checked before the index loops, which read both tables' ViewColumns.
            if (TableA.ViewColumns == null)
                throw new ArgumentException(string.Intern("TableA does not contain any View Columns."));
            if(TableB.ViewColumns == null)
                throw new ArgumentException(string.Intern("TableB does not contain any View Columns."));

            //5 Setup the Column Indexes
            SourceIndex = new List<DataCompareIndex>();            
            // One entry per TableA view column, in view order, pairing its position in A with the
            // position of the same-named column in B. GetChangeSets reads entry k for the k-th
            // Schema.Map item, so the two orders are expected to match.
            for (var i = 0; i < TableA.ViewColumns.Count; i++)
                SourceIndex.Add(new DataCompareIndex
                {
                    ColumnName = TableA.ViewColumns[i].ColumnName,
                    ColumnIndexA = TableA.ViewColumns[i].Index,
                    ColumnIndexB = TableB.ViewColumns[TableA.ViewColumns[i].ColumnName].Index,
                    Mode = Schema.GetDataSchemaItem(TableA.ViewColumns[i].ColumnName).Mode,
                    IsValidForCompare = Schema.GetDataSchemaItem(TableA.ViewColumns[i].ColumnName).TriggerUpdate
                });

            //6 Included Columns
            CompareIndex = new List<DataCompareIndex>();   
            // Only columns that Exists finds in IncludedColumns are compared. Mode selects how
            // values are compared, and IsValidForCompare (from TriggerUpdate) decides whether a
            // difference can mark a row Changed.
            for (var i = 0; i < TableA.ViewColumns.Count; i++)
                    if (Exists(TableA.ViewColumns[i].ColumnName, IncludedColumns))
                        CompareIndex.Add(new DataCompareIndex
                        {
                            ColumnName = TableA.ViewColumns[i].ColumnName,
                            ColumnIndexA = TableA.ViewColumns[i].Index,
                            ColumnIndexB = TableB.ViewColumns[TableA.ViewColumns[i].ColumnName].Index,
                            Mode = Schema.GetDataSchemaItem(TableA.ViewColumns[i].ColumnName).Mode,
                            IsValidForCompare = Schema.GetDataSchemaItem(TableA.ViewColumns[i].ColumnName).TriggerUpdate
                        });

            //7 Ignored Columns
            IgnoreIndex = new List<DataCompareIndex>();
            // Ignored columns are never compared; GetReport appends them so their values travel
            // with each change.
            for (var i = 0; i < TableA.ViewColumns.Count; i++)
                if (Exists(TableA.ViewColumns[i].ColumnName, IgnoredColumns))
                    IgnoreIndex.Add(new DataCompareIndex
                    {
                        ColumnName = TableA.ViewColumns[i].ColumnName,
                        ColumnIndexA = TableA.ViewColumns[i].Index,
                        ColumnIndexB = TableB.ViewColumns[TableA.ViewColumns[i].ColumnName].Index,
                        Mode = Schema.GetDataSchemaItem(TableA.ViewColumns[i].ColumnName).Mode,
                        IsValidForCompare = Schema.GetDataSchemaItem(TableA.ViewColumns[i].ColumnName).TriggerUpdate
                    });

            //8 Perform Compare
            Parallel.Invoke(
                () => CheckForDeleted(TableA, TableB),
                () => CheckForChanges(TableA, TableB));
        }

        /// <summary>
        /// Builds rows to add from Missing, rows to delete from Added and before-value pairs from
        /// Changed. Each table is filled only when the destination enables that operation; a
        /// disabled operation still yields a table with columns and no rows.
        /// </summary>
        public DataCompareChangeSet GetChangeSets()
        {
            // Create New Change List
            var schemaMap = new DataSchemaMapping(Schema, SourceObject.Side);

            // Add rows are headed by the source side's display names (A's when the source is
            // SideA), with each column also given the destination mapping of its schema item.
            var tAdded = new DataTableStore();
            foreach (var item in Schema.Map)
                tAdded.Columns
                    .Add(SourceObject.Side == UpdateSide.SideA ? item.ColumnDisplayNameA : item.ColumnDisplayNameB, schemaMap.MapColumnToDestination(item),
                        item.DataType);

            if (DestObject.EnableAdd)
            {
                foreach (var item in Missing)
                {
                    var newrow = tAdded.NewRow();
                    // Each source cell is copied into its mapped destination column; a cell with
                    // no mapping is skipped and leaves that column unset.
                    foreach (var col in item.SourceRow)
                    {
                        var destCol = schemaMap.MapColumnToDestination(col);
                        if (destCol != null)
                        {
                            newrow[destCol] = col.BeforeColumnValue;
                        }
                    }
                    tAdded.Rows.Add(newrow);
                }
            }

            // Delete rows use the other side's display names, since they come from Added, the rows
            // found only in TableB.
            var tDeleted = new DataTableStore();
            foreach (var item in Schema.Map)
                tDeleted.Columns
                    .Add(SourceObject.Side == UpdateSide.SideA ? item.ColumnDisplayNameB : item.ColumnDisplayNameA, schemaMap.MapColumnToDestination(item),
                        item.DataType);

            if (DestObject.EnableDelete)
            {
                foreach (var item in Added)
                {
                    var newrow = tDeleted.NewRow();
                    foreach (var col in item.SourceRow)
                    {
                        var destCol = schemaMap.MapColumnToDestination(col);
                        if (destCol != null)
                        {
                            newrow[destCol] = col.BeforeColumnValue;
                        }
                    }
                    tDeleted.Rows.Add(newrow);
                }
            }

            // Create Tabled for the Updated Changed Set
            var tUpdated = new DataTableStore();
            // Two columns per map item, A's then B's, so item k occupies columns 2k and 2k+1; a
            // map of three items gives six columns, and the loop below visits i = 0, 2, 4, reading
            // SourceIndex[0] to SourceIndex[2].
            foreach (var item in Schema.Map)
            {
                tUpdated.Columns.Add(item.ColumnDisplayNameA + "[Before]", item.DataType);
                tUpdated.Columns.Add(item.ColumnDisplayNameB + "[Before]", item.DataType);
            }
            
            if (DestObject.EnableUpdate)
            {

                foreach (var item in Changed)
                {
                    // Add our Update Row
                    var newrow = tUpdated.NewRow();

                    for (var i = 0; i < tUpdated.Columns.Count; i = i + 2)
                    {
                        // changedColumn is only found for columns that differed or are ignored; for equal
                        // columns the source value fills both cells.
                        var changedColumn = item.Row.Find(c => c.ColumnName.Equals(SourceIndex[i / 2].ColumnName));

                        // With the source on side A, column 2k holds the source row's value at A's
                        // index, and column 2k+1 holds the reported changed value.
                        if (SourceObject.Side == UpdateSide.SideA)
                        {
                            newrow[i] = item.SourceRow[SourceIndex[i / 2].ColumnIndexA].BeforeColumnValue;
                            newrow[i + 1] = changedColumn == null ? item.SourceRow[SourceIndex[i / 2].ColumnIndexA].BeforeColumnValue : changedColumn.BeforeColumnValue;
                        }
                        else
                        {
                            // Mirrored for side B: the B column (2k+1) holds the source value at
                            // B's index, and the A column (2k) holds the reported changed value.
                            newrow[i] = changedColumn == null ? item.SourceRow[SourceIndex[i / 2].ColumnIndexB].BeforeColumnValue : changedColumn.BeforeColumnValue;
                            newrow[i + 1] = item.SourceRow[SourceIndex[i / 2].ColumnIndexB].BeforeColumnValue;
                        }

                    }
                    tUpdated.Rows.Add(newrow);
                }
            }
            return new DataCompareChangeSet
            {
                Added = tAdded,
                Updated = tUpdated,
                Deleted = tDeleted
            };
        }

        /// <summary>
        /// Walks TableB's keys. A key also present in A is checked column by column; a key absent
        /// from A adds an Added item with B's row index in both index slots.
        /// </summary>
        private void CheckForChanges(DataTableStore a, DataTableStore b)
        {
            // With no B rows there is nothing to add or change; CheckForDeleted handles that case
            // by marking every A row Missing.
            if (b.Rows.Count == 0) return;
            int rowIndexA;
            int rowIndexB;

            // One instance is shared by every Added item; both identifier callbacks read TableB
            // because the row has no counterpart in A.
            var dataCompareItemAdd = new DeferredDataCompareItemData(GenerateRowAddedDataCompareColumnItemList, GetKeys, GetTable2Identifier, GetTable2Identifier);
            // Changed items also get GetReport, which lists their differing and ignored columns.
            var dataCompareItemChanged = new DeferredDataCompareItemData(GenerateRowDeletedDataCompareColumnItemList, GetReport, GetKey, GetTable1Identifier, GetTable2Identifier);


            foreach (var keyEntry in b.KeyIndex)
                if (a.KeyIndex.TryGetValue(keyEntry.Key, out rowIndexA))
                {
                    rowIndexB = keyEntry.Value;

                    var rowA = a.Rows[rowIndexA];
                    var rowB = b.Rows[rowIndexB];

                    // Only columns with IsValidForCompare can mark a row changed, and the break
                    // records each row once, at its first differing column: if columns 2 and 5
                    // differ, a single item is added when column 2 is reached.
                    foreach (var col in CompareIndex)
                        if (col.IsValidForCompare &&  ! Compare(rowA[col.ColumnIndexA], rowB[col.ColumnIndexB], col.Mode))
                        {
                            Changed.Add(new DataCompareItem(rowIndexA, rowIndexB, dataCompareItemChanged));
                            break;
                        }
                }
                else
                    Added.Add(new DataCompareItem(keyEntry.Value, keyEntry.Value, dataCompareItemAdd));
        }

        /// <summary>
        /// For one matched pair of rows, collects each CompareIndex column whose values differ plus
        /// every ignored column. Key columns are flagged via UniqueColumns, and ReadOnly and
        /// DataType come from TableA's column metadata.
        /// </summary>
        private DataCompareColumnItemList GetReport(int rowIndexA, int rowIndexB)
        {
            DataTableStoreRow rowA;
            var report = new DataCompareColumnItemList(TableB.Columns.Count);

            rowA = GetRow(rowIndexA);
            var rowB = rowIndexB >= 0 ? GetRow2(rowIndexB) : null;

            // Unlike CheckForChanges, this loop does not check IsValidForCompare, so a column that
            // differs without triggering an update still appears in the report.
            foreach (var t in CompareIndex)
                if ( ! Compare( rowA[t.ColumnIndexA], rowB[t.ColumnIndexB], t.Mode))
                {
                    var isKeyColumn = UniqueColumns.ContainsKey(t.ColumnName);
                    report.Add(new DataCompareColumnItem(t.ColumnName,
                                                         rowIndexB >= 0
                                                             ? rowB[t.ColumnIndexB]
                                                             : rowA[t.ColumnIndexA], rowA[t.ColumnIndexA], isKeyColumn,
                                                         rowA.Table.Columns[t.ColumnIndexA].
                                                             ReadOnly,
                                                         rowA.Table.Columns[t.ColumnIndexA].DataType) );
                }
            // Ignored columns are appended without comparison and carry both sides' values.
            for (var i = 0; i < IgnoreIndex.Count; i++)
            {
                var isKeyColumn = UniqueColumns.ContainsKey(IgnoreIndex[i].ColumnName);
                report.Add(new DataCompareColumnItem(IgnoreIndex[i].ColumnName, rowB[IgnoreIndex[i].ColumnIndexB],
                                                     rowA[IgnoreIndex[i].ColumnIndexA], isKeyColumn,
                                                     rowA.Table.Columns[IgnoreIndex[i].ColumnIndexA].ReadOnly,
                                                     rowA.Table.Columns[IgnoreIndex[i].ColumnIndexA].DataType) );
            }
            return report;
        }

        /// <summary>
        /// Lists every TableA column. When a B row index is given, that row is read at TableA's
        /// column positions; otherwise A's row supplies both values.
        /// </summary>
        private DataCompareColumnItemList GenerateRowDeletedDataCompareColumnItemList(int rowIndexA, int rowIndexB)
        {
            var report = new DataCompareColumnItemList(TableA.Columns.Count);
            var rowA = GetRow(rowIndexA);
            var rowB = rowIndexB >= 0 ? GetRow2(rowIndexB) : rowA;

            report.AddRange(TableA.Columns.Select(t => new DataCompareColumnItem(t.ColumnName, rowB[t.Index], rowA[t.Index], t.PrimaryKey, t.ReadOnly, t.DataType) ));
            return report;
        }
        /// <summary>
        /// The first index is a TableB row index, because CheckForChanges passes B's index in both
        /// slots, and that one row supplies both values of every column.
        /// </summary>
        private DataCompareColumnItemList GenerateRowAddedDataCompareColumnItemList(int rowIndexA, int rowIndexB)
        {
            var report = new DataCompareColumnItemList(TableB.Columns.Count);
            var rowB = GetRow2(rowIndexA);

            report.AddRange( TableB.Columns.Select(t => new DataCompareColumnItem(t.ColumnName, rowB[t.Index], rowB[t.Index], t.PrimaryKey, t.ReadOnly, t.DataType) ));

            return report;
        }

        private object GetTable1Identifier(int rowIndex, int colIndex)
        {
            return TableA.Rows[rowIndex].GetIdentifier<object>(colIndex);
        }

        private object GetTable2Identifier(int rowIndex, int colIndex)
        {
            return TableB.Rows[rowIndex].GetIdentifier<object>(colIndex);
        }

        private DataTableStoreRow GetRow(int rowIndex)
        {
            return TableA.Rows[rowIndex];
        }

        private DataTableStoreRow GetRow2(int rowIndex)
        {
            return TableB.Rows[rowIndex];
        }

        /// <summary>
        /// GetKey reads keys from TableA; GetKeys below reads them from TableB for Added items.
        /// </summary>
        private object GetKey(int rowIndex)
        {
            return TableA.GetKey(rowIndex);
        }

        private object GetKeys(int rowIndex)
        {
            return TableB.GetKey(rowIndex);
        }

        /// <summary>
        /// Every key in A with no match in B becomes a Missing item holding only A's row index.
        /// </summary>
        private void CheckForDeleted(DataTableStore a, DataTableStore b)
        {
            var dataCompareItemMissing = new DeferredDataCompareItemData(GenerateRowDeletedDataCompareColumnItemList, GetKey, GetTable1Identifier, GetTable2Identifier);
            
            // When B is empty, each A row is Missing without any key lookups.
            if (b.Rows.Count == 0)
            {
                foreach (var item in a.KeyIndex)
                    Missing.Add(new DataCompareItem(a.KeyIndex[item.Key], dataCompareItemMissing ));
            }
            else
            {
                foreach (var item in a.KeyIndex)
                    if (!b.KeyIndex.ContainsKey(item.Key))
                        Missing.Add(new DataCompareItem(a.KeyIndex[item.Key], dataCompareItemMissing));
            }
        }

        /// <summary>
        /// The base dispose runs on every call; the references are cleared only the first time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposed) return;
            UniqueColumns = null;
            IncludedColumns = null;
            IgnoredColumns = null;
            IgnoreIndex = null;
            CompareIndex = null;
            SourceIndex = null;
            disposed = true;
        }
    }   
}
