using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers
{
    /// <summary>
    /// Writes rows into a table through an ADO.NET connection, one parameterised INSERT, UPDATE or DELETE
    /// per row. The OLE DB, Access and ODBC writers share it; each opens its own connection.
    /// </summary>
    public abstract class DbDataSourceWriterBase : DataWriterProviderBase, IDataSourceWriter
    {
        public string TableName { get; set; }

        private DbConnection Connection { get; set; }

        private DataSchemaMapping Mapping { get; set; }

        protected string StartQuoteChar { get; set; } = "\"";

        protected string EndQuoteChar { get; set; } = "\"";

        protected string ParameterMarker { get; set; } = "?";

        protected int CommandTimeout { get; set; } = 90;

        protected DbDataSourceWriterBase(string tableName)
        {
            TableName = tableName;
        }

        /// <summary>
        /// Adds a parameter to the command, as the provider's own Parameters.AddWithValue does it.
        /// </summary>
        protected abstract void AddWithValue(DbCommand cmd, string parameterName, object value);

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
                                AddWithValue(cmd, SqlParameterName(n), GetValue(value.Value));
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
                                AddWithValue(cmd, SqlParameterName(n), GetValue(value.Value));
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
        private void AppendKeyWhere(StringBuilder sb, DbCommand cmd, DataCompareItemInvariant item, ref int n)
        {
            sb.Append(" WHERE ");
            var first = true;

            foreach (var key in item.SourceRow.Where(p => p.IsKey))
            {
                if (!first) sb.Append(" AND ");
                n++;
                sb.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, Mapping.MapColumnToDestination(key), EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(n)));
                AddWithValue(cmd, SqlParameterName(n), GetValue(key.BeforeColumnValue));
                first = false;
            }
        }

        /// <summary>
        /// Opens the connection and applies the added, changed and deleted rows.
        /// </summary>
        protected void Execute(Func<DbConnection> newConnection, List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSynchronizationStatus status)
        {
            Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            using (Connection = newConnection())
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
