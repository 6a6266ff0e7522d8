/*
 * Backs the column-mapping grid: a DataTable with fixed source, destination and option columns. It
 * fills placeholders into new rows and, after each add, change or delete, rechecks every row,
 * marking duplicated source or destination names and undefined data types as column errors. The
 * "<NONE>" placeholder means not mapped and is never counted as a duplicate, so any number of rows
 * may stay unmapped.
 */
using System.Collections.Generic;
using System.Data;

namespace Belverel.DataSync.Studio.Classes
{
    internal class DataMapDataTable : DataTable
    {
        private const string NotSet = "<NONE>";

        public DataMapDataTable()
        {
            Columns.Add("Source Column", typeof(string));
            Columns.Add("Key Column", typeof(bool));
            Columns.Add("Data Type", typeof(string));
            Columns.Add("Length", typeof(int));
            Columns.Add("Allow Null", typeof(bool));

            Columns.Add("Dest Column", typeof(string));
            Columns.Add("Ignore", typeof(bool));
            Columns.Add("ReadOnly", typeof(bool));
            Columns.Add("Dynamic", typeof(bool));
            Columns.Add("Lookup", typeof(bool));
            Columns.Add("LookupName", typeof(string));
            Columns.Add("LookupColumnName", typeof(string));
            Columns.Add("Mode", typeof(string));
            Columns.Add("TriggerUpdate", typeof(bool));
        }

        /// <summary>
        /// Validates with the Delete action, which makes ValidateMap skip re-checking the removed
        /// row and only rebuild the other rows' errors.
        /// </summary>
        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            ValidateMap(e);
            base.OnRowDeleted(e);
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            // Other actions, such as Commit or Rollback, skip validation.
            if (e.Action == DataRowAction.Add || e.Action == DataRowAction.Change || e.Action == DataRowAction.Delete)
            {
                ValidateMap(e);
            }

            base.OnRowChanged(e);
        }

        /// <summary>
        /// Errors are rebuilt from scratch on each call, so a duplicate flag disappears once the
        /// conflicting row is changed or removed.
        /// </summary>
        private void ValidateMap(DataRowChangeEventArgs e)
        {
            if (e.Row != null)
            {
                var sourceList = new HashSet<string>();
                var destList = new HashSet<string>();

                // Among the other rows, the first one holding a name keeps it cleanly and each
                // later one in Rows order is flagged; for A→X then B→X, only the B row gets the
                // error. Deleted rows are skipped because reading their current values throws in
                // ADO.NET.
                foreach (DataRow row in Rows)
                {
                    //We don't want to be comparing the changed row, or rows deleted earlier
                    if (row != e.Row && row.RowState != DataRowState.Deleted)
                    {
                        //Clear up any old error messages
                        row.ClearErrors();

                        // DBNull is read as unmapped, and names are compared case-sensitively by
                        // the HashSet.
                        var sourceColumn = row["Source Column"] == System.DBNull.Value ? NotSet : row["Source Column"].ToString();

                        if (sourceColumn != NotSet)
                        {
                            if (!sourceList.Contains(sourceColumn))
                            {
                                sourceList.Add(sourceColumn);
                            }
                            else
                            {
                                row.SetColumnError("Source Column", string.Format("Source Column [{0}] is already mapped.", sourceColumn));
                            }
                        }

                        var destColumn = row["Dest Column"] == System.DBNull.Value ? NotSet : row["Dest Column"].ToString();

                        if (destColumn != NotSet)
                        {
                            if (!destList.Contains(destColumn))
                            {
                                destList.Add(destColumn);
                            }
                            else
                            {
                                row.SetColumnError("Dest Column",
                                                   string.Format("Dest Column [{0}] is already mapped.", destColumn));
                            }
                        }
                    }
                }

                //We assume that the changed row is valid unless this is a delete event.
                if (e.Action != DataRowAction.Delete)
                {
                    //Clear the error list
                    e.Row.ClearErrors();

                    //Check that the changed row is valid after the change has been committed.
                    var sourceColumn = e.Row["Source Column"] == System.DBNull.Value ? NotSet : e.Row["Source Column"].ToString();
                    var destColumn = e.Row["Dest Column"] == System.DBNull.Value ? NotSet : e.Row["Dest Column"].ToString();

                    // The changed row is flagged against all other rows, including the first
                    // holder: with A→X and B→X present and C changed to X, both B and C show the
                    // error while A does not.
                    if (sourceColumn != NotSet && sourceList.Contains(sourceColumn))
                    {
                        e.Row.SetColumnError("Source Column",
                                             string.Format("Source Column [{0}] is already mapped.", sourceColumn));
                    }

                    if (destColumn != NotSet && destList.Contains(destColumn))
                    {
                        e.Row.SetColumnError("Dest Column",
                                             string.Format("Dest Column [{0}] is already mapped.", destColumn));
                    }
                }

                //Check if DataType is not set on schemaitems.
                foreach (DataRow row in Rows)
                {
                    // This runs after all error clearing above, so this flag survives; the type
                    // check keeps a DBNull value from being cast to string. Rows created through
                    // NewRow start with "<NONE>" here and stay flagged until a listed type is
                    // chosen.
                    if (row.RowState != DataRowState.Deleted && row["Data Type"].GetType() == typeof(string) && (string)row["Data Type"] == NotSet)
                    {
                        row.SetColumnError("Data Type", "Data Type not defined.");
                    }
                }
            }
        }

        /// <summary>
        /// Fills defaults into each new row: "&lt;NONE&gt;" for both names, Length -1, Mode
        /// Compare, TriggerUpdate true and false for the other flags; LookupName and
        /// LookupColumnName stay DBNull.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            DataRow result = base.NewRowFromBuilder(builder);

            if (result["Source Column"] == System.DBNull.Value)
            {
                result["Source Column"] = NotSet;
            }

            if (result["Dest Column"] == System.DBNull.Value)
            {
                result["Dest Column"] = NotSet;
            }

            // A data type not found in DataTypeList is replaced by the placeholder, and the string
            // cast only runs when the value is not DBNull.
            if (result["Data Type"] == System.DBNull.Value || !DataTypeList.GetDataTypeList().Contains((string)result["Data Type"]))
            {
                result["Data Type"] = NotSet;
            }

            if (result["Length"] == System.DBNull.Value)
            {
                result["Length"] = -1;
            }

            if (result["Allow Null"] == System.DBNull.Value)
            {
                result["Allow Null"] = false;
            }

            if (result["Key Column"] == System.DBNull.Value)
            {
                result["Key Column"] = false;
            }

            if (result["Ignore"] == System.DBNull.Value)
            {
                result["Ignore"] = false;
            }

            if (result["ReadOnly"] == System.DBNull.Value)
            {
                result["ReadOnly"] = false;
            }

            if (result["Dynamic"] == System.DBNull.Value)
            {
                result["Dynamic"] = false;
            }

            if (result["Lookup"] == System.DBNull.Value)
            {
                result["Lookup"] = false;
            }

            if (result["Mode"] == System.DBNull.Value)
            {
                result["Mode"] = DataSchemaCompareMode.Compare.ToString();
            }

            if (result["TriggerUpdate"] == System.DBNull.Value)
            {
                result["TriggerUpdate"] = true;
            }

            return result;
        }
    }
}
