/*
 * Reads rows from a database through ADO.NET, either by building a SELECT over the mapped columns
 * of SourceTable or by running a custom Command, and uses the same connection settings for
 * lookups, ad-hoc scalar and non-query calls, single-row updates and registry browsing. A full
 * read runs one query. A keyset read splits the keys into chunks and runs them in parallel, each
 * worker thread holding its own connection, and composite keysets go through a separate builder of
 * AND groups. The query paths get their factory from GetProviderFactory, which caches one factory
 * until ProviderName changes. Quoting, parameter-marker and timeout settings come from Initialize
 * or InitializeFromRegistry and shape every SQL string built here. Rows go into a DataTableStore
 * supplied by the caller, which can answer ABORT to stop the read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.DataSync.Core;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.Ado
{
    /// <summary>
    /// The attribute carries this provider's display metadata: its name, description, group and
    /// sort key.
    /// </summary>
    [ProviderInfo(Name = "ADO.NET", Description = "Generic ADO.NET Datasource (SQL Server, Oracle, PostgreSQL, MySQL)", Group = "SQL", SortKey = 1149)]
    public class AdoDataSourceReader : DataReaderProviderBase, IDataSourceRegistry, IDataSourceLookup, IDataSourceLookupIncremental, IDataSourceRegistryView
    {
        /// <summary>
        /// Holds the cached factory. It is null until the first GetProviderFactory call and is
        /// reset to null by the ProviderName setter.
        /// </summary>
        private AdoDbProviderFactory _provider;
        private string _ProviderName;
        /// <summary>
        /// Backing field for CommandWhere, holding the filter text without any leading "WHERE ".
        /// </summary>
        private string _commandWhere;
        /// <summary>
        /// Supplies MaxThreads, which caps the number of chunks the keyset reads run at the same
        /// time; one instance is created per reader.
        /// </summary>
        private readonly ParallelExecutionOptions pOptions = new ParallelExecutionOptions();

        /// <summary>
        /// A non-blank Command switches every read to that custom SQL instead of building a SELECT
        /// from SourceTable.
        /// </summary>
        private bool IsSqlMode => !string.IsNullOrWhiteSpace(Command);

        /// <summary>
        /// Custom SQL text. When it is not blank, every read starts from it instead of a generated
        /// SELECT, and GetWriter returns the null writer.
        /// </summary>
        public string Command { get; set; }
        /// <summary>
        /// ORDER BY expression without the keyword. Every read query appends it after " ORDER BY "
        /// when it is set, in both generated and SQL mode.
        /// </summary>
        public string CommandOrderBy { get; set; }

        /// <summary>
        /// Filter expression without the WHERE keyword. The full read appends it only to a
        /// generated SELECT. Keyset reads wrap it in parentheses and AND it with the key condition
        /// in both modes, so in SQL mode it is appended to the Command text as well.
        /// </summary>
        public string CommandWhere
        {
            get { return _commandWhere; }
            set
            {
                // Only an exact "WHERE " prefix with one space is stripped, in any letter case:
                // "where id > 5" becomes "id > 5", while "  WHERE id > 5" with leading spaces is
                // kept whole. Trim is applied only to stripped values.
                if (!string.IsNullOrEmpty(value))
                {
                    // A leading "WHERE " is removed because queries append their own " WHERE ";
                    // for example "WHERE id > 5" is stored as "id > 5".
                    _commandWhere = value.StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase) ? value.Substring(6).Trim() : value;
                }
                else
                {
                    // Null and empty are stored unchanged, and every query builder treats both as
                    // no filter.
                    _commandWhere = value;
                }
            }
        }

        /// <summary>
        /// Inserted after FROM exactly as written, with no StartQuoteChar or EndQuoteChar added, so
        /// any quoting or schema prefix must already be part of the value.
        /// </summary>
        public string SourceTable { get; set; }

        public string ProviderName
        {
            get { return _ProviderName; }
            set
            {
                // Changing the provider name drops the cached factory, so the next
                // GetProviderFactory call builds one for the new name.
                if (_ProviderName != value)
                {
                    _provider = null;
                }
                _ProviderName = value;
            }
        }

        /// <summary>
        /// GetConnectionString gives the string used to open connections, while
        /// SafeConnectionString is the form written out by GetInitializationParameters and
        /// GetRegistryInitializationParameters.
        /// </summary>
        public DataSyncSqlConnectionString ConnectionString { get; set; }

        /// <summary>
        /// Timeout in seconds, applied to every command this class creates; the default is 90.
        /// </summary>
        public int CommandTimeout { get; set; } = 90;

        /// <summary>
        /// Used as a string.Format pattern for every placeholder. Any braces other than {0} make
        /// Format throw, and the default "?" has no placeholder, so each slot gets a plain
        /// positional marker.
        /// </summary>
        public string ParameterMarker { get; set; } = "?";
        /// <summary>
        /// The start and end characters are wrapped around every column name this class writes into
        /// SQL, but never around table names or the CommandWhere and CommandOrderBy text. The
        /// default double quote is standard SQL identifier quoting.
        /// </summary>
        public string StartQuoteChar { get; set; } = "\"";

        public string EndQuoteChar { get; set; } = "\"";

        /// <summary>
        /// In single-key keyset reads, SqlInClause selects an IN list and any other value selects a
        /// chain of OR equalities. Composite reads always use OR groups of ANDs, whatever this is
        /// set to.
        /// </summary>
        public AdoIncrementalModeEnum IncrementalMode { get; set; }

        /// <summary>
        /// Number of keys, or of composite key sets, sent in one query by the keyset reads; the
        /// default is 100.
        /// </summary>
        public int IncrementalBatchSize { get; set; } = 100;

        /// <summary>
        /// Within this class it is only stored and round-tripped through the initialization
        /// parameters; the read paths do not use it.
        /// </summary>
        public int Transaction { get; set; }

        /// <summary>
        /// A value above 1 makes GetWriter return the batching writer; 1 or less gives the
        /// row-by-row writer.
        /// </summary>
        public int CommandBatchSize { get; set; } = 1;

        public AdoDataSourceReader()
        {
            // Turns on the base-class flag for incremental reconciliation, which this class serves
            // through the keyset overload of GetDataTable.
            SupportsIncrementalReconciliation = true;
        }

        /// <summary>
        /// The first factory created is cached and reused, and later calls ignore the argument
        /// until ProviderName changes and clears the cache.
        /// </summary>
        public virtual AdoDbProviderFactory GetProviderFactory(string providerInvariantName)
        {
            // The check and assignment are not locked. The keyset reads call this once before
            // their parallel loops start, so all worker threads share that one factory.
            return _provider ?? (_provider = new AdoDbProviderFactory(providerInvariantName));
        }

        /// <summary>
        /// Returns false here. GetSetupInterface passes the result to the setup UI, and subclasses
        /// may override it.
        /// </summary>
        protected virtual bool IsCustomAdoProvider()
        {
            return false;
        }

        /// <summary>
        /// Builds the column schema from the source without reading rows. Unlike the other query
        /// methods, it does not open the connection itself and leaves that to the adapter's
        /// FillSchema.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            // With neither a table nor a command configured, there is nothing to query and an
            // empty schema is returned.
            if (string.IsNullOrEmpty(SourceTable) && string.IsNullOrEmpty(Command))
            {
                return new DataSchema();
            }

            var provider = GetProviderFactory(ProviderName);

            // Built before the mode check and replaced in SQL mode. With SourceTable "dbo.Orders"
            // the text is "SELECT * FROM dbo.Orders"; with only a Command set, that Command is run
            // instead.
            var sql = $"SELECT * FROM {SourceTable}";

            if (IsSqlMode)
            {
                sql = Command;
            }

            using (var cn = provider.GetConnection(ConnectionString.GetConnectionString()))
            {
                var dt = new DataTable { TableName = CleanTableName(SourceTable) };

                using (var cmd = provider.CreateCommand(sql, cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;

                    using (var adapter = provider.CreateDataAdapter(cmd))
                    {
                        // FillSchema reads only the column metadata, so no data rows are fetched.
                        adapter.FillSchema(dt, SchemaType.Source);
                        // The DataSchema is built from the metadata that FillSchema put into dt.
                        return new DataSchema(dt);
                    }
                }
            }
        }

        /// <summary>
        /// Full read: builds one query, streams its rows into dt through the included columns, and
        /// returns the same dt instance.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Translates schema columns to their names on this reader's Side of the map.
            var mapping = new DataSchemaMapping(SchemaMap, Side);
            // The included columns drive both the SELECT list and the per-row copy. In SQL mode
            // the Command must return every one of them under its mapped name, or reading the row
            // fails.
            var includedColumns = SchemaMap.GetIncludedColumns();

            var provider = GetProviderFactory(ProviderName);

            var selectQuery = new StringBuilder();

            if (IsSqlMode)
            {
                // The custom Command is appended as it is written. In this overload CommandWhere
                // is applied only to the generated SELECT, while ORDER BY is appended in both modes.
                selectQuery.Append(Command);
            }
            else
            {
                selectQuery.Append("SELECT ");
                // columnWritten is true once a column has been written and
                // controls whether the comma separator is added.
                var columnWritten = false;

                foreach (var column in includedColumns)
                {
                    if (columnWritten) selectQuery.Append(", ");

                    // Names in the SELECT list come from GetMappedSourceColumn, while the row copy
                    // below reads them through mapping.MapColumnToDestination; the two must give
                    // the same name for each column.
                    var sourceColumn = GetMappedSourceColumn(column.ColumnName);

                    // With quote characters "[" and "]" and columns Id and Name, the text grows to
                    // "SELECT [Id], [Name]", and the FROM clause is added after the loop.
                    selectQuery.AppendFormat("{0}{1}{2}", StartQuoteChar, sourceColumn, EndQuoteChar);

                    columnWritten = true;
                }

                selectQuery.AppendFormat(" FROM {0}", SourceTable);

                if (!string.IsNullOrWhiteSpace(CommandWhere))
                {
                    selectQuery.AppendFormat(" WHERE {0}", CommandWhere);
                }
            }

            if (!string.IsNullOrWhiteSpace(CommandOrderBy))
            {
                selectQuery.AppendFormat(" ORDER BY {0}", CommandOrderBy);
            }

            using (var cn = provider.GetConnection(ConnectionString.GetConnectionString()))
            {
                // Opened only if the provider hands back a closed connection, so a connection that
                // is already open is used as it is.
                if (cn.State != ConnectionState.Open)
                    cn.Open();

                using (var cmd = provider.CreateCommand(selectQuery.ToString(), cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;

                    using (var reader = cmd.ExecuteReader())
                    {
                        // An empty result set leaves dt unchanged, and dt is returned as it was
                        // passed in.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var row = dt.NewRow();

                                foreach (var column in includedColumns)
                                {
                                    // Values are read by the mapped source column name, while rows
                                    // are stored under the schema column name.
                                    var sourceColumn = mapping.MapColumnToDestination(column);

                                    // Each raw value is converted to the DataType of its schema
                                    // column before it is stored.
                                    row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(reader[sourceColumn], column.DataType);
                                }

                                // The store can request a stop; the command is cancelled so that
                                // the rest of the result set is not streamed.
                                if (dt.Rows.Add(row) == DataTableStore.ABORT)
                                {
                                    cmd.Cancel();
                                    return dt;
                                }
                            }
                        }
                    }
                }
            }

            // When the reader is exhausted without an ABORT, dt holds every row of the result set.
            return dt;
        }

        /// <summary>
        ///     Lightweight overload - just get a reader...
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            // Composite keys need per-set AND groups, so they take a separate path.
            if (keyset.IsCompositeKeySet)
            {
                // The composite path builds and runs its own queries, so none of the steps below
                // apply to it.
                return GetDataTableComposite(dt, keyset);
            }

            // An empty keyset runs no query and returns dt as it was passed in.
            if (keyset.KeyValues.Any())
            {
                // The factory, mapping and column list are built once here and only read by the
                // worker threads.
                var provider = GetProviderFactory(ProviderName);
                var mapping = new DataSchemaMapping(SchemaMap, Side);
                var includedColumns = SchemaMap.GetIncludedColumns();

                var selectQuery = new StringBuilder();

                if (IsSqlMode)
                {
                    // In SQL mode a WHERE clause is appended to the Command text later. The
                    // Command must therefore end where a WHERE clause can follow: "SELECT * FROM
                    // v" becomes "SELECT * FROM v WHERE ...".
                    selectQuery.Append(Command);
                }
                else
                {
                    selectQuery.Append("SELECT ");
                    var columnWritten = false;

                    foreach (var column in includedColumns)
                    {
                        if (columnWritten) selectQuery.Append(", ");

                        var sourceColumn = GetMappedSourceColumn(column.ColumnName);

                        selectQuery.AppendFormat("{0}{1}{2}", StartQuoteChar, sourceColumn, EndQuoteChar);

                        columnWritten = true;
                    }

                    selectQuery.AppendFormat(" FROM {0}", SourceTable);
                }

                // Frozen into an immutable string so that every chunk can start a fresh builder
                // from it without any locking.
                var baseSql = selectQuery.ToString();

                // Keys are split into chunks of IncrementalBatchSize and each chunk runs as one
                // query; with 250 keys and a batch size of 100 that is 3 queries of 100, 100 and
                // 50 keys. Each worker thread opens its own connection in the local-init delegate
                // and disposes it in the final delegate.
                Parallel.ForEach(keyset.KeyValues.ChunkList(IncrementalBatchSize),
                                 new ParallelOptions { MaxDegreeOfParallelism = pOptions.MaxThreads },
                                 () =>
                                 {
                                     // Runs once per worker thread. The connection it returns is
                                     // reused for every chunk that thread processes.
                                     var cn = provider.GetConnection(ConnectionString.GetConnectionString());
                                     if (cn.State != ConnectionState.Open)
                                         cn.Open();
                                     return cn;
                                 },
                                 (valueset, state, connection) =>
                                 {
                                     // Each chunk builds its own SQL text from the shared base, so
                                     // parallel chunks never append to one builder; the key column
                                     // is mapped to its source-side name.
                                     var localSql = new StringBuilder(baseSql);
                                     // Maps the keyset's key column to the source-side name used
                                     // in the WHERE condition.
                                     var pm = mapping.MapColumnToDestination(keyset.KeyColumn);

                                     // Materialized once so that the marker loop, the OR loop and
                                     // the parameter loop all see the same keys in the same order.
                                     var pArr = valueset.ToList();
                                     var qMarks = "";

                                     for (var i = 0; i < pArr.Count; i++)
                                     {
                                         if (i > 0) qMarks += ",";

                                         // ParameterMarker is a format string whose {0} receives
                                         // the parameter name, so "?" yields "?" for every slot
                                         // while a marker such as "@{0}" yields "@p0", "@p1" and
                                         // so on.
                                         qMarks += string.Format(ParameterMarker, SqlParameterName(i));
                                     }

                                     if (!string.IsNullOrEmpty(CommandWhere))
                                     {
                                         localSql.AppendFormat(" WHERE ({0})", CommandWhere);
                                         // SqlInClause produces "key IN (p0,p1,...)"; any other
                                         // mode produces "(key = p0 OR key = p1 ...)". Both bind
                                         // the same parameters.
                                         if (IncrementalMode == AdoIncrementalModeEnum.SqlInClause)
                                         {
                                             // With keys 7, 8 and 9, key column Id and marker "?",
                                             // this appends AND "Id" IN (?,?,?); with marker
                                             // "@{0}" the list is (@p0,@p1,@p2).
                                             localSql.AppendFormat(" AND {0}{1}{2} IN ({3})", StartQuoteChar, pm, EndQuoteChar, qMarks);
                                         }
                                         else
                                         {
                                             // The OR list is wrapped in parentheses so that it
                                             // binds as a single condition against the AND with
                                             // CommandWhere.
                                             localSql.Append(" AND (");
                                             for (var i = 0; i < pArr.Count; i++)
                                             {
                                                 if (i > 0) localSql.Append(" OR ");
                                                 // Three keys give ("Id" = ? OR "Id" = ? OR "Id" = ?)
                                                 // after the AND.
                                                 localSql.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, pm, EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(i)));
                                             }
                                             localSql.Append(")");
                                         }
                                     }
                                     else
                                     {
                                         if (IncrementalMode == AdoIncrementalModeEnum.SqlInClause)
                                         {
                                             // With no CommandWhere the IN list is the whole
                                             // condition, so no extra parentheses are needed.
                                             localSql.AppendFormat(" WHERE {0}{1}{2} IN ({3})", StartQuoteChar, pm, EndQuoteChar, qMarks);
                                         }
                                         else
                                         {
                                             // With no CommandWhere the OR chain is the only
                                             // condition, so it is left without parentheses: WHERE
                                             // "Id" = ? OR "Id" = ?.
                                             localSql.Append(" WHERE ");
                                             for (var i = 0; i < pArr.Count; i++)
                                             {
                                                 if (i > 0) localSql.Append(" OR ");
                                                 localSql.AppendFormat("{0}{1}{2} = {3}", StartQuoteChar, pm, EndQuoteChar, string.Format(ParameterMarker, SqlParameterName(i)));
                                             }
                                         }
                                     }

                                     // ORDER BY sorts only within one chunk. Chunks run in
                                     // parallel, so rows from different chunks can reach dt in any
                                     // order.
                                     if (!string.IsNullOrEmpty(CommandOrderBy))
                                     {
                                         localSql.AppendFormat(" ORDER BY {0}", CommandOrderBy);
                                     }

                                     using (var cmd = provider.CreateCommand(localSql.ToString(), connection))
                                     {
                                         cmd.CommandType = CommandType.Text;
                                         cmd.CommandTimeout = CommandTimeout;

                                         // Parameters are added in the same 0-based order as the
                                         // markers in the SQL, which positional markers like "?"
                                         // depend on; a chunk of 3 keys adds p0, p1 and p2.
                                         for (var i = 0; i < pArr.Count; i++)
                                         {
                                             // Key values are passed as they are; unlike the
                                             // composite path, null is not replaced with DBNull
                                             // here.
                                             cmd.Parameters.Add(provider.CreateParameterWithValue(SqlParameterName(i), pArr[i]));
                                         }

                                         using (var reader = cmd.ExecuteReader())
                                         {
                                             // The reader null check and HasRows guard skip a
                                             // chunk that returns nothing.
                                             if (reader != null && reader.HasRows)
                                             {
                                                 while (reader.Read())
                                                 {
                                                     var row = dt.NewRow();
                                                     foreach (var column in includedColumns)
                                                     {
                                                         var sourceColumn = mapping.MapColumnToDestination(column);

                                                         row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(reader[sourceColumn], column.DataType);
                                                     }

                                                     // Rows from every chunk are added to the one shared
                                                     // dt from several threads. ABORT cancels this
                                                     // command and asks the loop to stop starting new
                                                     // chunks, but chunks already running may still add
                                                     // rows.
                                                     if (dt.Rows.Add(row) == DataTableStore.ABORT)
                                                     {
                                                         cmd.Cancel();
                                                         state.Break();
                                                         // The connection is still returned after an ABORT,
                                                         // so the final delegate can dispose it.
                                                         return connection;
                                                     }
                                                 }
                                             }
                                         }
                                     }

                                     // Returning the connection hands it to the next chunk this
                                     // thread picks up.
                                     return connection;
                                 },
                                 connection =>
                                 {
                                     // Runs once per worker thread after its last chunk and closes
                                     // the connection that thread opened.
                                     connection.Dispose();
                                 });

            }

            // Parallel.ForEach blocks until every chunk has finished or the loop has stopped, so
            // dt is complete on return. An exception thrown in a chunk reaches the caller wrapped
            // in an AggregateException.
            return dt;
        }

        /// <summary>
        /// Composite-key version of the keyset read. Each key is a set of values matched against
        /// CompositeKeyColumns, and the parallel, per-thread connection pattern is the same as in
        /// the single-key read.
        /// </summary>
        private DataTableStore GetDataTableComposite(DataTableStore dt, DataTableKeySet keyset)
        {

            // Composite lookups must be built from CompositeKeyColumns and CompositeKeyValues, so
            // a single-key keyset is rejected here.
            if (!keyset.IsCompositeKeySet)
            {
                throw new InvalidOperationException("The keyset is not a Composite KeySet.");
            }

            // An empty set of composite keys runs no query, and dt is returned unchanged.
            if (keyset.CompositeKeyValues.Any())
            {
                var provider = GetProviderFactory(ProviderName);
                var mapping = new DataSchemaMapping(SchemaMap, Side);
                var includedColumns = SchemaMap.GetIncludedColumns();

                var selectQuery = new StringBuilder();

                if (IsSqlMode)
                {
                    selectQuery.Append(Command);
                }
                else
                {
                    selectQuery.Append("SELECT ");
                    var columnWritten = false;

                    foreach (var column in includedColumns)
                    {
                        if (columnWritten) selectQuery.Append(", ");

                        var sourceColumn = GetMappedSourceColumn(column.ColumnName);

                        selectQuery.AppendFormat("{0}{1}{2}", StartQuoteChar, sourceColumn, EndQuoteChar);

                        columnWritten = true;
                    }

                    selectQuery.AppendFormat(" FROM {0}", SourceTable);
                }

                // Shared read-only by all chunks, as in the single-key path.
                var baseSql = selectQuery.ToString();

                // Chunks count key sets, not values: with 2 key columns and a batch size of 100,
                // each query binds 200 parameters.
                Parallel.ForEach(keyset.CompositeKeyValues.ChunkList(IncrementalBatchSize),
                                 new ParallelOptions { MaxDegreeOfParallelism = pOptions.MaxThreads },
                                 () =>
                                 {
                                     var cn = provider.GetConnection(ConnectionString.GetConnectionString());
                                     if (cn.State != ConnectionState.Open)
                                         cn.Open();
                                     return cn;
                                 },
                                 (valueset, state, connection) =>
                                 {
                                     var localSql = new StringBuilder(baseSql);

                                     var pIndex = 0;
                                     // Set once the first group has been written, so that " OR "
                                     // goes only between groups.
                                     var keySetWritten = false;
                                     var innerClause = string.Empty;

                                     foreach (var itemSet in valueset)
                                     {
                                         if (keySetWritten) innerClause += " OR ";

                                         // pIndex runs across all key sets in the chunk, so each
                                         // column of each set gets its own parameter. For 2 key
                                         // columns and 3 sets this gives p0..p5, in the form (a=p0
                                         // AND b=p1) OR (a=p2 AND b=p3) OR (a=p4 AND b=p5).
                                         var keySetClause = string.Join(" AND ", keyset.CompositeKeyColumns.Select(c => StartQuoteChar + mapping.MapColumnToDestination(c) + EndQuoteChar + "=" + string.Format(ParameterMarker, SqlParameterName(pIndex++))));

                                         innerClause += "(" + keySetClause + ")";

                                         keySetWritten = true;
                                     }

                                     if (!string.IsNullOrEmpty(CommandWhere))
                                     {
                                         // innerClause is wrapped in parentheses so that its ORs
                                         // stay inside the AND with CommandWhere.
                                         localSql.Append(" WHERE (" + CommandWhere + ") AND (" + innerClause + ")");
                                     }
                                     else
                                     {
                                         // With no CommandWhere the OR of groups is the whole
                                         // condition and needs no outer parentheses.
                                         localSql.Append(" WHERE " + innerClause);
                                     }

                                     if (!string.IsNullOrEmpty(CommandOrderBy))
                                     {
                                         // As in the single-key path, this ordering holds only
                                         // within one chunk.
                                         localSql.Append(" ORDER BY " + CommandOrderBy);
                                     }

                                     using (var cmd = provider.CreateCommand(localSql.ToString(), connection))
                                     {
                                         cmd.CommandType = CommandType.Text;
                                         cmd.CommandTimeout = CommandTimeout;
                                         
                                         // pIndex is reset to 0 so that parameters are bound in
                                         // the same order the markers were written above; null key
                                         // parts are bound as DBNull.
                                         pIndex = 0;
                                         
                                         // Binding walks the same sets in the same order as the
                                         // SQL builder. Each set must list its values in
                                         // CompositeKeyColumns order and with the same count, or
                                         // parameters would no longer line up with their markers.
                                         foreach (var itemSet in valueset)
                                         {
                                             foreach (var o in itemSet)
                                             {
                                                 cmd.Parameters.Add(provider.CreateParameterWithValue(SqlParameterName(pIndex++), o ?? DBNull.Value));
                                             }
                                         }

                                         using (var reader = cmd.ExecuteReader())
                                         {
                                             if (reader != null && reader.HasRows)
                                             {
                                                 while (reader.Read())
                                                 {
                                                     var row = dt.NewRow();
                                                     foreach (var column in includedColumns)
                                                     {
                                                         var sourceColumn = mapping.MapColumnToDestination(column);

                                                         row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(reader[sourceColumn], column.DataType);
                                                     }

                                                     if (dt.Rows.Add(row) == DataTableStore.ABORT)
                                                     {
                                                         cmd.Cancel();
                                                         state.Break();
                                                         // Returning the connection after the break leaves
                                                         // its disposal to the final delegate.
                                                         return connection;
                                                     }
                                                 }
                                             }
                                         }
                                     }

                                     return connection;
                                 },
                                 connection =>
                                 {
                                     // Disposes the connection that this worker's local-init
                                     // delegate opened.
                                     connection.Dispose();
                                 });

            }

            return dt;
        }

        /// <summary>
        /// Chooses the writer used to apply changes to this source, based on the mode and
        /// CommandBatchSize.
        /// </summary>
        public override IDataSourceWriter GetWriter()
        {
            // A custom SQL query has no single target table, so its writes go to a writer that
            // does nothing.
            if (IsSqlMode)
            {
                return new NullWriterDataSourceProvider { SchemaMap = SchemaMap };
            }

            // A CommandBatchSize above 1 selects the batching writer.
            if (CommandBatchSize > 1)
            {
                // Only the table name and schema map are given to the writer here.
                return new AdoDataSourceWriterBatch(SourceTable) { SchemaMap = SchemaMap };
            }

            return new AdoDataSourceWriter(SourceTable) { SchemaMap = SchemaMap };
        }

        /// <summary>
        /// Each setting is written as a name and string value, with a config key for every entry
        /// except RegistryKey. Initialize reads the same names back, and the connection string goes
        /// out in its safe form.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("ProviderName", ProviderName, GetConfigKey(nameof(ProviderName))),
                new ProviderParameter("ConnectionString", ConnectionString.SafeConnectionString, GetConfigKey(nameof(ConnectionString))),
                new ProviderParameter("SourceTable", SourceTable, GetConfigKey(nameof(SourceTable))),
                new ProviderParameter("StartQuoteChar", StartQuoteChar, GetConfigKey(nameof(StartQuoteChar))),
                new ProviderParameter("EndQuoteChar", EndQuoteChar, GetConfigKey(nameof(EndQuoteChar))),
                new ProviderParameter("ParameterMarker", ParameterMarker, GetConfigKey(nameof(ParameterMarker))),
                new ProviderParameter("IncrementalMode", IncrementalMode.ToString(), GetConfigKey(nameof(IncrementalMode))),
                new ProviderParameter("IncrementalBatchSize", IncrementalBatchSize.ToString(), GetConfigKey(nameof(IncrementalBatchSize))),
                new ProviderParameter("Transaction", Transaction.ToString(), GetConfigKey(nameof(Transaction))),
                new ProviderParameter("CommandBatchSize", CommandBatchSize.ToString(), GetConfigKey(nameof(CommandBatchSize))),
                new ProviderParameter("Command", Command, GetConfigKey(nameof(Command))),
                new ProviderParameter("CommandWhere", CommandWhere, GetConfigKey(nameof(CommandWhere))),
                new ProviderParameter("CommandOrderBy", CommandOrderBy, GetConfigKey(nameof(CommandOrderBy))),
                new ProviderParameter("CommandTimeout", CommandTimeout.ToString(CultureInfo.InvariantCulture), GetConfigKey(nameof(CommandTimeout)))
            };
        }

        /// <summary>
        /// Applies each parameter by name. Unknown names are ignored, and a name given twice keeps
        /// its last value. ProviderName goes through its setter, so the cached factory is cleared.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                // The config key is recorded for every parameter before the switch, including
                // names the switch does not handle.
                AddConfigKey(parameter.Name, parameter.ConfigKey);
                switch (parameter.Name)
                {
                    case "RegistryKey":
                        RegistryKey = parameter.Value;
                        break;
                    case "ProviderName":
                        ProviderName = parameter.Value;
                        break;
                    case "ConnectionString":
                        // The wrapper is built with the SecurityService current at this call.
                        ConnectionString = new DataSyncSqlConnectionString(SecurityService, parameter.Value);
                        break;
                    case "SourceTable":
                        SourceTable = parameter.Value;
                        break;
                    case "StartQuoteChar":
                        StartQuoteChar = parameter.Value;
                        break;
                    case "EndQuoteChar":
                        EndQuoteChar = parameter.Value;
                        break;
                    case "ParameterMarker":
                        ParameterMarker = parameter.Value;
                        break;
                    case "IncrementalMode":
                        // Values that fail to parse are ignored and the current value is kept; the
                        // same holds for the integer settings below.
                        if (Enum.TryParse(parameter.Value, out AdoIncrementalModeEnum mode))
                        {
                            IncrementalMode = mode;
                        }
                        break;
                    case "IncrementalBatchSize":
                        if (int.TryParse(parameter.Value, out var iBatchSize))
                        {
                            IncrementalBatchSize = iBatchSize;
                        }
                        break;
                    case "Command":
                        Command = parameter.Value;
                        break;
                    case "CommandWhere":
                        // Goes through the property setter, so a leading "WHERE " is stripped here
                        // as well.
                        CommandWhere = parameter.Value;
                        break;
                    case "CommandOrderBy":
                        CommandOrderBy = parameter.Value;
                        break;
                    case "CommandTimeout":
                        if (int.TryParse(parameter.Value, out var ct))
                        {
                            CommandTimeout = ct;
                        }
                        break;
                    case "Transaction":
                        if (int.TryParse(parameter.Value, out var t))
                        {
                            Transaction = t;
                        }
                        break;
                    case "CommandBatchSize":
                        if (int.TryParse(parameter.Value, out var cBatch))
                        {
                            CommandBatchSize = cBatch;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Names a shared connection entry. InitializeFromRegistry loads it, and it decides which
        /// configuration UI GetRegistryInterface returns.
        /// </summary>
        public string RegistryKey { get; set; }

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            // When no entry is found for the key, nothing is changed.
            var item = provider.Get(RegistryKey);

            if (item != null)
            {
                // Only the connection-level settings come from the registry entry. Table, command
                // and batching settings stay as they are.
                foreach (var p in item.Parameters)
                {
                    switch (p.Name)
                    {
                        case "ProviderName":
                            ProviderName = p.Value;
                            break;
                        case "ConnectionString":
                            ConnectionString = new DataSyncSqlConnectionString(SecurityService, p.Value);
                            break;
                        case "StartQuoteChar":
                            StartQuoteChar = p.Value;
                            break;
                        case "EndQuoteChar":
                            EndQuoteChar = p.Value;
                            break;
                        case "ParameterMarker":
                            ParameterMarker = p.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Lists exactly the five connection-level settings that InitializeFromRegistry reads back,
        /// with the connection string in its safe form.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("ProviderName", ProviderName),
                new ProviderParameter("ConnectionString", ConnectionString.SafeConnectionString),
                new ProviderParameter("StartQuoteChar", StartQuoteChar),
                new ProviderParameter("EndQuoteChar", EndQuoteChar),
                new ProviderParameter("ParameterMarker", ParameterMarker)
            };
        }

        /// <summary>
        /// Without a registry key the plain configuration UI is returned. Otherwise a
        /// registry-aware UI is created at runtime from its assembly-qualified type name.
        /// </summary>
        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(RegistryKey))
            {
                return GetConfigurationInterface();
            }

            return InstanceHelper.CreateInstance<object>("Belverel.DataSync.Providers.UI.Ado.AdoDataSourceReaderConfigurationWithRegistry, Belverel.DataSync.Providers.UI", this);
        }

        /// <summary>
        /// Reads the requested columns of a lookup source into a table, using this reader's
        /// connection unless the source's Config supplies another.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            // A new instance of the same concrete type is built so that the lookup query does not
            // change this reader's settings. Config entries override the values inherited from
            // this reader.
            var provider = InstanceHelper.CreateInstance<AdoDataSourceReader>(GetType());
            provider.ConnectionString = source.Config.ContainsKey("ConnectionString") ? new DataSyncSqlConnectionString(SecurityService, source.Config["ConnectionString"]) : ConnectionString;
            // Command, CommandWhere and CommandOrderBy are not taken from this reader. When Config
            // lacks them they are null, so the lookup runs a generated SELECT without filter or
            // ordering.
            provider.Command = source.Config.ContainsKey("Command") ? source.Config["Command"] : null;
            provider.CommandWhere = source.Config.ContainsKey("CommandWhere") ? source.Config["CommandWhere"] : null;
            provider.CommandOrderBy = source.Config.ContainsKey("CommandOrderBy") ? source.Config["CommandOrderBy"] : null;
            provider.CommandTimeout = CommandTimeout;
            provider.ProviderName = ProviderName;
            provider.StartQuoteChar = StartQuoteChar;
            provider.EndQuoteChar = EndQuoteChar;
            provider.ParameterMarker = ParameterMarker;
            // Falls back to the lookup source's Name when Config has no SourceTable.
            provider.SourceTable = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name;
            provider.Initialize(SecurityService);
            // The schema query runs on its own connection, so a lookup makes two round trips: one
            // for the schema and one for the data.
            var schema = provider.GetDefaultDataSchema();
            // Replaced with an empty schema so that only the columns matched below are selected.
            provider.SchemaMap = new DataSchema();

            // Only the schema columns named in the request are kept, matched without regard to
            // case, so the lookup selects just those columns.
            foreach (var col in schema.Map)
            {
                foreach (var column in columns)
                {
                    // Columns keep the schema's order, not the request's, and a name requested
                    // twice is added twice.
                    if (col.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                        provider.SchemaMap.Map.Add(col.Copy());
                }
            }

            return provider.GetDataTable();
        }

        /// <summary>
        /// Returns one value from a lookup source, using this reader's factory together with a
        /// connection string and table taken from the source's Config when it has them.
        /// </summary>
        public object GetLookupValue(DataLookupSource source, string column, IDictionary<string, object> conditions)
        {
            var factory = GetProviderFactory(ProviderName);
            // The variable named provider here holds the connection string wrapper, not a factory.
            var provider = source.Config.ContainsKey("ConnectionString") ? new DataSyncSqlConnectionString(SecurityService, source.Config["ConnectionString"]) : ConnectionString;
            var tableName = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name;
            var timeout = CommandTimeout;

            // The column is quoted but tableName is not. With conditions Code and Region and
            // marker "@{0}", this gives SELECT "Name" FROM T WHERE "Code" = @p1 AND "Region" =
            // @p2.
            var sql = $"SELECT {StartQuoteChar}{column}{EndQuoteChar} FROM {tableName} WHERE ";

            // Condition parameters start at p1, because i is incremented before the name is built.
            // The binding loop below repeats the same increment-then-name order so that the names
            // and their positions line up.
            var i = 0;
            foreach (var c in conditions.Keys)
            {
                if (i > 0) sql += " AND ";
                i++;
                sql += $"{StartQuoteChar}{c}{EndQuoteChar} = {string.Format(ParameterMarker, SqlParameterName(i))}";
            }

            using (var cn = factory.GetConnection(provider.GetConnectionString()))
            {
                if (cn.State != ConnectionState.Open)
                    cn.Open();

                using (var cmd = factory.CreateCommand(sql, cn))
                {
                    cmd.CommandTimeout = timeout;
                    cmd.CommandType = CommandType.Text;

                    i = 0;
                    foreach (var c in conditions.Keys)
                    {
                        i++;
                        cmd.Parameters.Add(factory.CreateParameterWithValue(SqlParameterName(i), conditions[c]));
                    }

                    var ret = cmd.ExecuteScalar();

                    // A DBNull scalar comes back as null to the caller. Null is also returned when
                    // there is no matching row.
                    return ret == DBNull.Value ? null : ret;
                }
            }
        }

        public object ExecuteScalar(string sql, params object[] parameters)
        {
            var provider = GetProviderFactory(ProviderName);

            using (var cn = provider.GetConnection(ConnectionString.GetConnectionString()))
            {
                if (cn.State != ConnectionState.Open)
                    cn.Open();

                using (var cmd = provider.CreateCommand(sql, cn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    cmd.CommandType = CommandType.Text;

                    for (var i = 0; i < parameters.Length; i++)
                    {
                        cmd.Parameters.Add(provider.CreateParameterWithValue(SqlParameterName(i), parameters[i]));
                    }

                    // A DBNull result is returned as it is, unlike in GetLookupValue.
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Same binding as ExecuteScalar, returning the row count the provider reports.
        /// </summary>
        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            var provider = GetProviderFactory(ProviderName);

            using (var cn = provider.GetConnection(ConnectionString.GetConnectionString()))
            {
                if (cn.State != ConnectionState.Open)
                    cn.Open();

                using (var cmd = provider.CreateCommand(sql, cn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    cmd.CommandType = CommandType.Text;

                    for (var i = 0; i < parameters.Length; i++)
                    {
                        cmd.Parameters.Add(provider.CreateParameterWithValue(SqlParameterName(i), parameters[i]));
                    }

                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets one column of the row whose single key equals item.Key and reports whether any row
        /// was affected.
        /// </summary>
        public bool UpdateSourceRow(string column, object value, DataCompareItemInvariant item)
        {
            // The unique columns of the schema map act as the key for the WHERE clause.
            var keyset = SchemaMap.GetUniqueColumns();

            // A single-column WHERE is built, so zero key columns and composite keys are both
            // rejected.
            if (keyset.Count != 1)
            {
                throw new ArgumentException("Only 1 key column supported for this method.");
            }

            // The new value is bound as p0 and the key as p1. The key column name is taken from
            // the side of the schema map this reader serves.
            var sql =
              $"UPDATE {SourceTable} SET {$"{StartQuoteChar}{column}{EndQuoteChar}"}={string.Format(ParameterMarker, SqlParameterName(0))} WHERE {$"{StartQuoteChar}{(Side == DataSchemaSide.SideA ? keyset[0].ColumnNameA : keyset[0].ColumnNameB)}{EndQuoteChar}"}={string.Format(ParameterMarker, SqlParameterName(1))}";

            // With marker "?", column Status and key Id this runs UPDATE T SET "Status"=? WHERE
            // "Id"=?, binding value then key. It returns true when at least one row changed and
            // false when none matched.
            return ExecuteNonQuery(sql, value, item.Key) > 0;
        }

        /// <summary>
        /// Goes through GetProviderFactory, so a factory cached earlier is reused whatever
        /// providerName is passed. A null factory is passed on as a null inner factory.
        /// </summary>
        public virtual AdoDbSqlSchemaProvider GetSchemaProvider(string providerName, string connectionString, string schema)
        {
            var factory = GetProviderFactory(providerName);
            return new AdoDbSqlSchemaProvider(providerName, factory != null ? factory.Factory : null, connectionString, schema);
        }

        /// <summary>
        /// Turns a 0-based index into a name such as "p0". Every parameter this class binds is
        /// named here, so the names always match the markers written with the same index.
        /// </summary>
        private static string SqlParameterName(int index)
        {
            return $"p{index}";
        }

        /// <summary>
        /// Creates the setup UI at runtime from its assembly-qualified type name, passing this
        /// reader, the security service and the IsCustomAdoProvider flag.
        /// </summary>
        public override IDataSourceSetup GetSetupInterface()
        {
            return InstanceHelper.CreateInstance<IDataSourceSetup>("Belverel.DataSync.Providers.UI.Ado.AdoDataSourceReaderUI, Belverel.DataSync.Providers.UI", this, SecurityService, IsCustomAdoProvider());
        }

        /// <summary>
        /// Creates the plain configuration UI at runtime from its assembly-qualified type name.
        /// </summary>
        public override object GetConfigurationInterface()
        {
            return InstanceHelper.CreateInstance<object>("Belverel.DataSync.Providers.UI.Ado.AdoDataSourceReaderConfiguration, Belverel.DataSync.Providers.UI", this);
        }

        /// <summary>
        /// Wraps the raw string with the current SecurityService, the same way Initialize does.
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            ConnectionString = new DataSyncSqlConnectionString(SecurityService, connectionString);
        }

        /// <summary>
        /// Places connections of this provider under "Database Connections" with database icons,
        /// and QueryTool is set to true for them.
        /// </summary>
        public virtual RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo
            {
                GroupName = "Database Connections",
                ConnectionGroupImage = RegistryImageEnum.Database,
                ConnectionImage = RegistryImageEnum.Connection,
                QueryTool = true
            };
        }

        /// <summary>
        /// Builds the registry tree for this connection: a SQL Query node whose items set Command,
        /// plus Tables and Views folders whose items set SourceTable. FillRegistryView then lists
        /// the database objects, which needs a working connection.
        /// </summary>
        public virtual RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            var dataType = InstanceHelper.GetTypeNameString(GetType());

            var sqlquery = new RegistryFolderType
            {
                DataType = dataType,
                Image = RegistryImageEnum.Function,
                Preview = false,
                ParameterName = ("Command")
            };

            // A single item with an empty value, labelled "SQL Query".
            sqlquery.AddFolderItem("", "SQL Query");

            // Each node carries this reader's quote and marker settings, so a reader created from
            // the node builds its SQL the same way.
            sqlquery.AddConnectionParameter("StartQuoteChar", StartQuoteChar);
            sqlquery.AddConnectionParameter("EndQuoteChar", EndQuoteChar);
            sqlquery.AddConnectionParameter("ParameterMarker", ParameterMarker);

            var tables = new RegistryFolder
            {
                FolderName = "Tables",
                Image = RegistryImageEnum.Table,
                Completed = true,
                FolderObjectType = new RegistryFolderType { Preview = true, ParameterName = "SourceTable", DataType = dataType, Image = RegistryImageEnum.TableSmall }
            };

            tables.FolderObjectType.AddConnectionParameter("StartQuoteChar", StartQuoteChar);
            tables.FolderObjectType.AddConnectionParameter("EndQuoteChar", EndQuoteChar);
            tables.FolderObjectType.AddConnectionParameter("ParameterMarker", ParameterMarker);

            var views = new RegistryFolder
            {
                FolderName = "Views",
                Image = RegistryImageEnum.Table,
                Completed = true,
                FolderObjectType = new RegistryFolderType { Preview = true, ParameterName = "SourceTable", DataType = dataType, Image = RegistryImageEnum.Function }
            };

            views.FolderObjectType.AddConnectionParameter("StartQuoteChar", StartQuoteChar);
            views.FolderObjectType.AddConnectionParameter("EndQuoteChar", EndQuoteChar);
            views.FolderObjectType.AddConnectionParameter("ParameterMarker", ParameterMarker);

            // Runs after the folder types are set up, so the items it adds land in folders that
            // are already configured.
            FillRegistryView(sqlquery, tables, views);

            return new RegistryViewContainer(sqlquery, new[] { tables, views });
        }

        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }

        /// <summary>
        /// Lists the tables and views of the current database into the two folders, using a schema
        /// provider built from this reader's provider name and connection string.
        /// </summary>
        protected virtual void FillRegistryView(RegistryFolderType rootFolder, RegistryFolder tables, RegistryFolder views)
        {
            // A null schema argument leaves the choice of schema to the schema provider.
            var schemaProvider = GetSchemaProvider(ProviderName, ConnectionString.GetConnectionString(), null);
            var databaseName = schemaProvider.GetDatabaseName();
            // SingleOrDefault throws if more than one database has the current name; with no
            // match, the tables are loaded with a null database.
            var database = schemaProvider.LoadDatabases().Where(p => p.Name == databaseName).SingleOrDefault();

            var tableList = schemaProvider.LoadTables(database);

            foreach (var t in tableList)
            {
                var quotedTableName = t.ToQualifiedName();
                // The menu label is schema.name when a schema exists, while the stored value is
                // the provider's qualified name.
                var tableIdentifier = string.IsNullOrEmpty(t.Schema) ? t.Name : $"{t.Schema}.{t.Name}";

                // Added items hold the qualified name as the value for SourceTable. Because
                // SourceTable goes into FROM without extra quoting, that name has to be ready for
                // SQL as it is.
                tables.AddFolderItem(quotedTableName, tableIdentifier);
            }

            var viewList = schemaProvider.LoadViews(database);

            foreach (var v in viewList)
            {
                var quotedViewName = v.ToQualifiedName();
                // Views are labelled and stored the same way as tables.
                var viewIdentifier = string.IsNullOrEmpty(v.Schema) ? v.Name : $"{v.Schema}.{v.Name}";

                views.AddFolderItem(quotedViewName, viewIdentifier);
            }
        }
    }
}
