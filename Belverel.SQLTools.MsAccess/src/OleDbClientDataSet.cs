/*
 * Loads query results into a DynamicDataSet over OleDb and writes edits back one row at a time.
 * DoFill runs SqlText, reads the source schema and seeds auto-increment columns past the loaded
 * maximum, marking the set read-only when that fails or several tables return. Insert, update and
 * delete each build a statement with positional ? markers from columns_edit and CompareColumns,
 * open a fresh connection, and throw when no row is affected. Insert and update then call
 * DoGetRowCurrentValues to reread the row by its unique columns before AcceptChanges, so values
 * set by the database reach the row.
 */
#region Using Directives

using System;
using System.Text;
using System.Data;
using System.Data.OleDb;

using Belverel.SQLTools.Common;

#endregion

namespace Belverel.SQLTools.MsAccess
{
    public class OleDbClientDataSet : DynamicDataSet
    {
        public OleDbClientDataSet()
        { 
        }

        public OleDbClientDataSet(SqlDatabase database) : base(database)
        {
        }

        protected override void DoFill(IDbConnection connection)
        {
            using (OleDbCommand command = new OleDbCommand(SqlText, (OleDbConnection)connection))
            {
                command.CommandTimeout = CommandTimeout;              
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
                {
                    // Fill returns the number of rows added. Schema and seeds are read only when
                    // at least one row arrived.
                    if (adapter.Fill(this) > 0)
                    {
                        // Any failure while reading the schema or seeding marks the set read-only
                        // instead of propagating.
                        try
                        {
                            // SchemaType.Source adds the source's keys and AutoIncrement flags to
                            // the tables just filled.
                            adapter.FillSchema(this, SchemaType.Source);

                            foreach (DataTable dt in base.Tables)
                            {
                                //Set the auto inc. column seeds to the top of the current data set
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    if (dc.AutoIncrement)
                                    {
                                        long id = Convert.ToInt64(dt.Compute(String.Format("MAX({0})", dc.ColumnName), string.Empty));
                                        // e.g. MAX(Id) of 41 with step 1 sets the seed to 42, so
                                        // new rows get ids past the loaded ones.
                                        dc.AutoIncrementSeed = id + dc.AutoIncrementStep;
                                    }
                                }
                            }
                        }
                        catch { _readOnly = true; }
                    }

                    // A result with several tables is read-only whether or not the schema step
                    // succeeded.
                    if (base.Tables.Count > 1)
                    {
                        _readOnly = true;
                    }
                }
            }
        }

        protected override void DoInsertRow(DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            // For columns_edit [Name, Age] this builds INSERT INTO table (Name, Age) VALUES (?,
            // ?), with each name passed through EscapeObject.
            sb.AppendFormat("INSERT INTO {0} (", EscapeObject(Table.TableName));
            for (int i = 0; i < columns_edit.Count; i++)
            {
                sb.AppendFormat("{0}", EscapeObject((string)columns_edit[i]));
                if (i < columns_edit.Count - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(") VALUES (");
            for (int i = 0; i < columns_edit.Count; i++)
            {
                sb.AppendFormat("?", EscapeObject((string)columns_edit[i]), i + 1);
                if (i < columns_edit.Count - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(")");
            using (OleDbConnection connection = (OleDbConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (OleDbCommand cmd = new OleDbCommand(sb.ToString(), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;                        
                    for (int i = 0; i < columns_edit.Count; i++)
                    {
                        // OleDb binds ? markers by position, so the @p names are only labels.
                        // Values must be added in columns_edit order, and they use the row's
                        // current values.
                        cmd.Parameters.AddWithValue(string.Format("@p{0}", i + 1), Row[(string)columns_edit[i], DataRowVersion.Current]);
                    }
                    // Zero affected rows throws before the row is reread or accepted, so the row
                    // keeps its pending state.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        throw new Exception("No rows updated!");
                    }
                }
            }

            // The stored row is reread first, so values filled in by the database are in the row
            // before AcceptChanges makes them the original values.
            DoGetRowCurrentValues(Row);
            Row.AcceptChanges();
        }

        protected override void DoDeleteRow(DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            // The WHERE clause uses the original values of CompareColumns, so it matches the row
            // as it was loaded.
            sb.AppendFormat("DELETE FROM {0} ", EscapeObject(Table.TableName));
            sb.Append(" WHERE ");
            for (int i = 0; i < CompareColumns.Count; i++)
            {
                DataColumn dc = (DataColumn)CompareColumns[i];
                if (dc.AllowDBNull && Convert.IsDBNull(Row[dc.ColumnName, DataRowVersion.Original]))
                {
                    // A nullable column whose original value is NULL matches NULL. There is still
                    // only one "?", so the parameter count equals CompareColumns.Count.
                    sb.AppendFormat("({0} = ? OR {0} IS NULL)", EscapeObject(dc.ColumnName), i + 1);
                }
                else
                {
                    sb.AppendFormat("({0} = ?)", EscapeObject(dc.ColumnName), i + 1);
                }
                if (i < CompareColumns.Count - 1)
                {
                    sb.Append(" AND ");
                }
            }
            using (OleDbConnection connection = (OleDbConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (OleDbCommand cmd = new OleDbCommand(sb.ToString(), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;                       
                    for (int i = 0; i < CompareColumns.Count; i++)
                    {
                        DataColumn dc = (DataColumn)CompareColumns[i];                            
                        cmd.Parameters.AddWithValue(string.Format("@p{0}", i + 1), Row[dc.ColumnName, DataRowVersion.Original]);
                    }
                    // When no row matches those original values, the exception leaves the row
                    // deleted but not accepted.
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        throw new Exception("No rows updated!");
                    }
                }
            }

            // For a deleted row, AcceptChanges removes it from its DataTable.
            Row.AcceptChanges();
        }

        protected override void DoUpdateRow(DataRow Row)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("UPDATE {0} ", EscapeObject(Table.TableName));
            sb.Append("SET ");
            for (int i = 0; i < columns_edit.Count; i++)
            {
                // SET markers come first, then WHERE markers. For example, two edited columns and
                // one compare column bind @p1 and @p2 in SET and @p3 in WHERE, and the loops below
                // add values in that same order.
                sb.AppendFormat("{0} = ?", EscapeObject((string)columns_edit[i]), i + 1);
                if (i < columns_edit.Count - 1)
                {
                    sb.Append(", ");
                }
            }
            sb.Append(" WHERE ");
            for (int i = 0; i < CompareColumns.Count; i++)
            {
                DataColumn dc = (DataColumn)CompareColumns[i];
                // As in DoDeleteRow, a nullable column whose original value is NULL also matches
                // through IS NULL, still with one marker.
                if (dc.AllowDBNull && Convert.IsDBNull(Row[dc.ColumnName, DataRowVersion.Original]))
                {
                    sb.AppendFormat("({0} = ? OR {0} IS NULL)", EscapeObject(dc.ColumnName), i + columns_edit.Count + 1);
                }
                else
                {
                    sb.AppendFormat("({0} = ?)", EscapeObject(dc.ColumnName), i + columns_edit.Count + 1);
                }
                if (i < CompareColumns.Count - 1)
                {
                    sb.Append(" AND ");
                }
            }
            using (OleDbConnection connection = (OleDbConnection)Database.Connection.GetConnection(Database.Name))
            {
                using (OleDbCommand cmd = new OleDbCommand(sb.ToString(), connection))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = _commandTimeout;
                    for (int i = 0; i < columns_edit.Count; i++)
                    {
                        // Edited columns take current values; compare columns below take original
                        // values.
                        cmd.Parameters.AddWithValue(string.Format("@p{0}", i + 1), Row[(string)columns_edit[i], DataRowVersion.Current]);
                    }
                    for (int i = 0; i < CompareColumns.Count; i++)
                    {
                        DataColumn dc = (DataColumn)CompareColumns[i];
                        cmd.Parameters.AddWithValue(string.Format("@p{0}", i + columns_edit.Count + 1), Row[dc.ColumnName, DataRowVersion.Original]);
                    }
                    if (cmd.ExecuteNonQuery() == 0)
                    {
                        throw new Exception("No rows updated!");
                    }
                }
            }

            DoGetRowCurrentValues(Row);
            Row.AcceptChanges();
        }

        protected override void DoGetRowCurrentValues(DataRow Row)
        {
            // Returns at once when the set has no unique columns, because rows are found again
            // only by them.
            if (!HasUniqueColumns)
                return;

            this.dataLoading = true;   // Stop the events from being triggered.
            // Any failure during the reread is swallowed, so the insert or update still counts as
            // done. The finally clears dataLoading either way.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT ");
                for (int i = 0; i < Table.Columns.Count; i++)
                {
                    sb.AppendFormat("{0}", EscapeObject(Table.Columns[i].ColumnName));
                    if (i < Table.Columns.Count - 1)
                    {
                        sb.Append(", ");
                    }
                }
                sb.AppendFormat(" FROM {0} WHERE ", EscapeObject(Table.TableName));
                for (int i = 0; i < UniqueColumns.Count; i++)
                {
                    DataColumn dc = (DataColumn)UniqueColumns[i];
                    // Matches on the current values of UniqueColumns, so a key changed by this
                    // edit or set by the insert is looked up as it is now.
                    sb.AppendFormat("{0} = ?", EscapeObject(dc.ColumnName), i + 1);
                    if (i < UniqueColumns.Count - 1)
                    {
                        sb.Append(" AND ");
                    }
                }

                using (OleDbConnection connection = (OleDbConnection)Database.Connection.GetConnection(Database.Name))
                {
                    using (OleDbCommand cmd = new OleDbCommand(sb.ToString(), connection))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = _commandTimeout;
                        for (int i = 0; i < UniqueColumns.Count; i++)
                        {
                            DataColumn dc = (DataColumn)UniqueColumns[i];
                             cmd.Parameters.AddWithValue(string.Format("@p{0}", i + 1), Row[dc.ColumnName, DataRowVersion.Current]);
                        }

                        // SingleRow reads at most the first match. If none is found, the row is
                        // left unchanged.
                        using (OleDbDataReader reader = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (reader.HasRows)
                            {
                                reader.Read();

                                foreach (DataColumn dc in Table.Columns)
                                {
                                    // Read-only columns are skipped, because assigning them would
                                    // throw.
                                    if (!dc.ReadOnly)
                                    {
                                        Row[dc.ColumnName] = reader[dc.ColumnName];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                this.dataLoading = false;
            }
        }
    }
}
