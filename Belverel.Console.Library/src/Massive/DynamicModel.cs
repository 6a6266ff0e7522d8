using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Belverel.Console.Library.Massive
{
    /// <summary>
    /// Data access over one table: rows come back as name/value dictionaries, values bind to @0, @1, ...
    /// in the order given. Statements without a table (Query, Scalar, Execute) work on any model.
    /// </summary>
    public class DynamicModel
    {
        private readonly string _connectionString;

        public string TableName { get; private set; }
        public string PrimaryKeyField { get; private set; }

        public DynamicModel(string connectionString, string tableName = "", string primaryKeyField = "ID")
        {
            _connectionString = connectionString;
            TableName = tableName;
            PrimaryKeyField = string.IsNullOrEmpty(primaryKeyField) ? "ID" : primaryKeyField;
        }

        public SqlConnection OpenConnection()
        {
            var connection = new SqlConnection(_connectionString);
            connection.OpenWithRetry();
            return connection;
        }

        private async Task<SqlConnection> OpenConnectionAsync()
        {
            var connection = new SqlConnection(_connectionString);
            await connection.OpenWithRetryAsync().ConfigureAwait(false);
            return connection;
        }

        public SqlCommand CreateCommand(string sql, SqlConnection connection, params object[] args)
        {
            var command = new SqlCommand(sql, connection);
            if (args != null)
                command.AddParams(args);
            return command;
        }

        public SqlCommand CreateAnyCommand(string sql, params object[] args)
        {
            return CreateCommand(sql, null, args);
        }

        private static List<IDictionary<string, object>> ReadRows(SqlDataReader reader)
        {
            var result = new List<IDictionary<string, object>>();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var value = reader.GetValue(i);
                    row[reader.GetName(i)] = value == DBNull.Value ? null : value;
                }
                result.Add(row);
            }
            return result;
        }

        public IEnumerable<IDictionary<string, object>> Query(string sql, params object[] args)
        {
            using (var connection = OpenConnection())
            using (var command = CreateCommand(sql, connection, args))
            using (var reader = command.ExecuteReaderWithRetry())
            {
                return ReadRows(reader);
            }
        }

        public async Task<IEnumerable<IDictionary<string, object>>> QueryAsync(string sql, params object[] args)
        {
            using (var connection = await OpenConnectionAsync().ConfigureAwait(false))
            using (var command = CreateCommand(sql, connection, args))
            using (var reader = await command.ExecuteReaderWithRetryAsync().ConfigureAwait(false))
            {
                return ReadRows(reader);
            }
        }

        public object Scalar(string sql, params object[] args)
        {
            using (var connection = OpenConnection())
            using (var command = CreateCommand(sql, connection, args))
            {
                return command.ExecuteScalarWithRetry();
            }
        }

        public async Task<object> ScalarAsync(string sql, params object[] args)
        {
            using (var connection = await OpenConnectionAsync().ConfigureAwait(false))
            using (var command = CreateCommand(sql, connection, args))
            {
                return await command.ExecuteScalarWithRetryAsync().ConfigureAwait(false);
            }
        }

        public int Execute(string sql, params object[] args)
        {
            return Execute(new[] { CreateAnyCommand(sql, args) });
        }

        public Task<int> ExecuteAsync(string sql, params object[] args)
        {
            return ExecuteAsync(new[] { CreateAnyCommand(sql, args) });
        }

        public int Execute(SqlCommand command)
        {
            return Execute(new[] { command });
        }

        public Task<int> ExecuteAsync(SqlCommand command)
        {
            return ExecuteAsync(new[] { command });
        }

        /// <summary>
        /// Runs the commands in one transaction and returns the rows they touched.
        /// </summary>
        public int Execute(IEnumerable<SqlCommand> commands)
        {
            var result = 0;
            using (var connection = OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var command in commands)
                {
                    command.Connection = connection;
                    command.Transaction = transaction;
                    result += command.ExecuteNonQueryWithRetry();
                }
                transaction.Commit();
            }
            return result;
        }

        public async Task<int> ExecuteAsync(IEnumerable<SqlCommand> commands)
        {
            var result = 0;
            using (var connection = await OpenConnectionAsync().ConfigureAwait(false))
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var command in commands)
                {
                    command.Connection = connection;
                    command.Transaction = transaction;
                    result += await command.ExecuteNonQueryWithRetryAsync().ConfigureAwait(false);
                }
                transaction.Commit();
            }
            return result;
        }

        /// <summary>
        /// Runs the commands in one transaction and returns the scalar of each, in order.
        /// </summary>
        public IList<T> ExecuteScalar<T>(IEnumerable<SqlCommand> commands)
        {
            var result = new List<T>();
            using (var connection = OpenConnection())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var command in commands)
                {
                    command.Connection = connection;
                    command.Transaction = transaction;
                    result.Add(ConvertScalar<T>(command.ExecuteScalarWithRetry()));
                }
                transaction.Commit();
            }
            return result;
        }

        public async Task<IList<T>> ExecuteScalarAsync<T>(IEnumerable<SqlCommand> commands)
        {
            var result = new List<T>();
            using (var connection = await OpenConnectionAsync().ConfigureAwait(false))
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var command in commands)
                {
                    command.Connection = connection;
                    command.Transaction = transaction;
                    result.Add(ConvertScalar<T>(await command.ExecuteScalarWithRetryAsync().ConfigureAwait(false)));
                }
                transaction.Commit();
            }
            return result;
        }

        private static T ConvertScalar<T>(object value)
        {
            if (value == null || (value == DBNull.Value && typeof(T) != typeof(object)))
                return default(T);
            if (value is T t)
                return t;
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        private string BuildSelect(string where, string orderBy, int limit, string columns)
        {
            var sql = new StringBuilder("SELECT ");
            if (limit > 0)
                sql.AppendFormat("TOP {0} ", limit);
            sql.Append(string.IsNullOrEmpty(columns) ? "*" : columns);
            sql.AppendFormat(" FROM {0}", TableName);
            if (!string.IsNullOrEmpty(where))
                sql.Append(where.TrimStart().StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase) ? " " + where : " WHERE " + where);
            if (!string.IsNullOrEmpty(orderBy))
                sql.Append(orderBy.TrimStart().StartsWith("ORDER BY ", StringComparison.OrdinalIgnoreCase) ? " " + orderBy : " ORDER BY " + orderBy);
            return sql.ToString();
        }

        public IEnumerable<IDictionary<string, object>> All(string where = "", string orderBy = "", int limit = 0, string columns = "*", params object[] args)
        {
            return Query(BuildSelect(where, orderBy, limit, columns), args);
        }

        public Task<IEnumerable<IDictionary<string, object>>> AllAsync(string where = "", string orderBy = "", int limit = 0, string columns = "*", params object[] args)
        {
            return QueryAsync(BuildSelect(where, orderBy, limit, columns), args);
        }

        /// <summary>
        /// Returns the row with the given key, or null.
        /// </summary>
        public IDictionary<string, object> Single(object key, string columns = "*")
        {
            return All($"[{PrimaryKeyField}]=@0", "", 1, columns, key).FirstOrDefault();
        }

        private string BuildPaged(string where, string orderBy, string columns, out string countSql)
        {
            if (string.IsNullOrEmpty(orderBy))
                orderBy = $"[{PrimaryKeyField}]";
            var filter = string.IsNullOrEmpty(where) ? "" : (where.TrimStart().StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase) ? " " + where : " WHERE " + where);
            countSql = $"SELECT COUNT(*) FROM {TableName}{filter}";
            return $"SELECT {(string.IsNullOrEmpty(columns) ? "*" : columns)} FROM {TableName}{filter} ORDER BY {orderBy} OFFSET @{{0}} ROWS FETCH NEXT @{{1}} ROWS ONLY";
        }

        private static object[] WithPaging(object[] args, int skip, int take, out string skipName, out string takeName)
        {
            var list = (args ?? new object[0]).ToList();
            skipName = list.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
            list.Add(skip);
            takeName = list.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
            list.Add(take);
            return list.ToArray();
        }

        public IEnumerable<IDictionary<string, object>> SkipAndTake(string where, string orderBy, string columns, int skip, int take, params object[] args)
        {
            var sql = BuildPaged(where, orderBy, columns, out _);
            var allArgs = WithPaging(args, skip, take, out var skipName, out var takeName);
            return Query(string.Format(sql, skipName, takeName), allArgs);
        }

        public DynamicPagedResult Paged(string where = "", string orderBy = "", string columns = "*", int pageSize = 20, int currentPage = 1, params object[] args)
        {
            var sql = BuildPaged(where, orderBy, columns, out var countSql);
            var total = Convert.ToInt32(Scalar(countSql, args) ?? 0);
            var allArgs = WithPaging(args, Math.Max(currentPage - 1, 0) * pageSize, pageSize, out var skipName, out var takeName);
            return new DynamicPagedResult
            {
                TotalRecords = total,
                TotalPages = pageSize > 0 ? (total + pageSize - 1) / pageSize : 0,
                Items = Query(string.Format(sql, skipName, takeName), allArgs)
            };
        }

        public async Task<DynamicPagedResult> PagedAsync(string where = "", string orderBy = "", string columns = "*", int pageSize = 20, int currentPage = 1, params object[] args)
        {
            var sql = BuildPaged(where, orderBy, columns, out var countSql);
            var total = Convert.ToInt32(await ScalarAsync(countSql, args).ConfigureAwait(false));
            var allArgs = WithPaging(args, Math.Max(currentPage - 1, 0) * pageSize, pageSize, out var skipName, out var takeName);
            return new DynamicPagedResult
            {
                TotalRecords = total,
                TotalPages = pageSize > 0 ? (total + pageSize - 1) / pageSize : 0,
                Items = await QueryAsync(string.Format(sql, skipName, takeName), allArgs).ConfigureAwait(false)
            };
        }

        /// <summary>
        /// INSERT of the object's values, followed by SELECT SCOPE_IDENTITY() so the command's scalar is the
        /// new key. The key column is only written when includeKey is set.
        /// </summary>
        public SqlCommand CreateInsertCommand(object o, bool includeKey = false)
        {
            var values = o.ToDictionary().Where(kv => includeKey || !string.Equals(kv.Key, PrimaryKeyField, StringComparison.OrdinalIgnoreCase)).ToList();
            var command = CreateAnyCommand("");
            var columns = new List<string>();
            var parameters = new List<string>();
            foreach (var kv in values)
            {
                columns.Add($"[{kv.Key}]");
                parameters.Add($"@{command.Parameters.Count}");
                command.AddParam(kv.Value);
            }
            var sql = new StringBuilder();
            if (includeKey)
                sql.AppendFormat("SET IDENTITY_INSERT {0} ON;\r\n", TableName);
            sql.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2});\r\n", TableName, string.Join(", ", columns), string.Join(", ", parameters));
            if (includeKey)
                sql.AppendFormat("SET IDENTITY_INSERT {0} OFF;\r\n", TableName);
            sql.Append("SELECT SCOPE_IDENTITY()");
            command.CommandText = sql.ToString();
            return command;
        }

        public SqlCommand CreateUpdateCommand(object o, object key)
        {
            var values = o.ToDictionary().Where(kv => !string.Equals(kv.Key, PrimaryKeyField, StringComparison.OrdinalIgnoreCase)).ToList();
            var command = CreateAnyCommand("");
            var sets = new List<string>();
            foreach (var kv in values)
            {
                sets.Add($"[{kv.Key}]=@{command.Parameters.Count}");
                command.AddParam(kv.Value);
            }
            var keyName = $"@{command.Parameters.Count}";
            command.AddParam(key);
            command.CommandText = $"UPDATE {TableName} SET {string.Join(", ", sets)} WHERE [{PrimaryKeyField}]={keyName}";
            return command;
        }

        public SqlCommand CreateDeleteCommand(string where = "", object key = null, params object[] args)
        {
            var command = CreateAnyCommand("", args);
            var sql = $"DELETE FROM {TableName}";
            if (key != null)
            {
                sql += $" WHERE [{PrimaryKeyField}]=@{command.Parameters.Count}";
                command.AddParam(key);
            }
            else if (!string.IsNullOrEmpty(where))
            {
                sql += where.TrimStart().StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase) ? " " + where : " WHERE " + where;
            }
            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Inserts the row and returns its new key.
        /// </summary>
        public object Insert(object o)
        {
            return ExecuteScalar<object>(new[] { CreateInsertCommand(o) })[0];
        }

        public async Task<object> InsertAsync(object o)
        {
            return (await ExecuteScalarAsync<object>(new[] { CreateInsertCommand(o) }).ConfigureAwait(false))[0];
        }

        public int Update(object o, object key)
        {
            return Execute(CreateUpdateCommand(o, key));
        }

        public Task<int> UpdateAsync(object o, object key)
        {
            return ExecuteAsync(CreateUpdateCommand(o, key));
        }

        public int Delete(object key = null, string where = "", params object[] args)
        {
            return Execute(CreateDeleteCommand(where, key, args));
        }

        public Task<int> DeleteAsync(object key = null, string where = "", params object[] args)
        {
            return ExecuteAsync(CreateDeleteCommand(where, key, args));
        }
    }
}
