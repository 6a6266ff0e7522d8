using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Access
{
    /// <summary>
    /// Writes rows into a table of an Access database through OLE DB, one parameterised INSERT,
    /// UPDATE or DELETE per row, with [bracketed] names.
    /// </summary>
    public class AccessDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        public string TableName { get; set; }

        private OleDbConnection Connection { get; set; }

        private DataSchemaMapping Mapping { get; set; }

        private string StartQuoteChar { get; set; } = "[";

        private string EndQuoteChar { get; set; } = "]";

        private string ParameterMarker { get; set; } = "?";

        private int CommandTimeout { get; set; } = 90;

        public AccessDataSourceWriter(string tableName)
        {
            TableName = tableName;
        }

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0) return;

            var done = 0;
            foreach (var item in items.Select(p => new DataCompareItemInvariant(p)))
            {
                if (!status.ContinueProcessing) return;

                try
                {
                    Automation?.BeforeAddItem(this, item, null);

                    if (item.Sync)
                    {
                        using (var cmd = Connection.CreateCommand())
                        {
                            var values = AddItemToDictionary(Mapping, item);
                            var columns = new StringBuilder();
                            var markers = new StringBuilder();
                            var n = 0;

                            foreach (var value in values)
                            {
                                if (n > 0)
                                {
                                    columns.Append(", ");
                                    markers.Append(", ");
                                }

                                n++;
                                columns.AppendFormat("{0}{1}{2}", StartQuoteChar, value.Key, EndQuoteChar);
                                markers.Append(string.Format(ParameterMarker, SqlParameterName(n)));
                                cmd.Parameters.AddWithValue(SqlParameterName(n), GetValue(value.Value));
                            }

                            cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", TableName, columns, markers);
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = CommandTimeout;
                            cmd.ExecuteNonQuery();
                        }

                        Automation?.AfterAddItem(this, item, null);
                        ClearSyncStatus(item.ToDataCompareItem());
                    }
                }
                catch (Exception e)
                {
                    HandleError(status, e, item);
                }
                finally
                {
                    status.Progress(items.Count, ++done);
                }
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0) return;

            var done = 0;
            foreach (var item in items.Select(p => new DataCompareItemInvariant(p)))
            {
                if (!status.ContinueProcessing) return;

                try
                {
                    Automation?.BeforeUpdateItem(this, item, null);

                    if (item.Sync)
                    {
                        using (var cmd = Connection.CreateCommand())
                        {
                            var sb = new StringBuilder();
                            var n = 0;

                            sb.AppendFormat("UPDATE {0} SET ", TableName);

                            foreach (var value in UpdateItemToDictionary(Mapping, item))
                            {
                                if (n > 0) sb.Append(", ");
                                n++;
                                sb.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, value.Key, EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(n)));
                                cmd.Parameters.AddWithValue(SqlParameterName(n), GetValue(value.Value));
                            }

                            AppendKeyWhere(sb, cmd, item, ref n);

                            cmd.CommandText = sb.ToString();
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = CommandTimeout;
                            cmd.ExecuteNonQuery();
                        }

                        Automation?.AfterUpdateItem(this, item, null);
                        ClearSyncStatus(item.ToDataCompareItem());
                    }
                }
                catch (Exception e)
                {
                    HandleError(status, e, item);
                }
                finally
                {
                    status.Progress(items.Count, ++done);
                }
            }
        }

        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            if (items == null || items.Count == 0) return;

            var done = 0;
            foreach (var item in items.Select(p => new DataCompareItemInvariant(p)))
            {
                if (!status.ContinueProcessing) return;

                try
                {
                    Automation?.BeforeDeleteItem(this, item, null);

                    if (item.Sync)
                    {
                        using (var cmd = Connection.CreateCommand())
                        {
                            var sb = new StringBuilder();
                            var n = 0;

                            sb.AppendFormat("DELETE FROM {0}", TableName);
                            AppendKeyWhere(sb, cmd, item, ref n);

                            cmd.CommandText = sb.ToString();
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = CommandTimeout;
                            cmd.ExecuteNonQuery();
                        }

                        Automation?.AfterDeleteItem(this, item, null);
                        ClearSyncStatus(item.ToDataCompareItem());
                    }
                }
                catch (Exception e)
                {
                    HandleError(status, e, item);
                }
                finally
                {
                    status.Progress(items.Count, ++done);
                }
            }
        }

        /// <summary>
        /// The row is found by the before-values of its key columns.
        /// </summary>
        private void AppendKeyWhere(StringBuilder sb, OleDbCommand cmd, DataCompareItemInvariant item, ref int n)
        {
            sb.Append(" WHERE ");
            var first = true;

            foreach (var key in item.SourceRow.Where(p => p.IsKey))
            {
                if (!first) sb.Append(" AND ");
                n++;
                sb.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, Mapping.MapColumnToDestination(key), EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(n)));
                cmd.Parameters.AddWithValue(SqlParameterName(n), GetValue(key.BeforeColumnValue));
                first = false;
            }
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            if (!(reader is AccessDataSourceReader r))
            {
                return;
            }

            if (r.CommandTimeout > 0)
            {
                CommandTimeout = r.CommandTimeout;
            }

            Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            using (Connection = new OleDbConnection(r.ConnectionString()))
            {
                Connection.Open();

                if (addItems != null && status.ContinueProcessing)
                    AddItems(addItems, status);

                if (updateItems != null && status.ContinueProcessing)
                    UpdateItems(updateItems, status);

                if (deleteItems != null && status.ContinueProcessing)
                    DeleteItems(deleteItems, status);
            }
        }

        private static void HandleError(IDataSynchronizationStatus status, Exception e, DataCompareItemInvariant item)
        {
            if (!status.FailOnError)
                status.LogMessage(string.Format("[{0}] {1}", item.Key, e.Message));

            if (status.FailOnError)
                throw e;
        }

        private static string SqlParameterName(int index)
        {
            return string.Format("p{0}", index);
        }

        private static object GetValue(object value)
        {
            return value ?? DBNull.Value;
        }
    }
}
