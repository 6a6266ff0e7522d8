/*
 * Exposes a fixed set of database tables as named lists for generic reads, writes and schema
 * queries. Each public data call first resolves the list name to a WebStoreTable through
 * StoreTableGet(string), then builds a Massive DynamicModel on the settings' connection string
 * with that table and its update-key column. Reads either fetch one row by key or return a page;
 * any filter or order expression is first checked against the column schema read from
 * INFORMATION_SCHEMA. Add, Update and Delete build one command per item, and column lists pass
 * through EnsureColumnList.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Massive;

namespace Belverel.Console.Library.Services
{
    public class WebStoreDataService : IWebStoreDataService
    {
        private readonly ISettings _settingsService;

        public WebStoreDataService(ISettings settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Builds a new list on every call. TableName is the bracketed SQL name, and TableUpdateKey
        /// is the column that identifies a row: Name for Configuration and Registry, ID for the
        /// rest.
        /// </summary>
        public IEnumerable<WebStoreTable> StoreTableGetList()
        {
            return new List<WebStoreTable>()
            {
                new WebStoreTable() { Name = "Assemblies", TableName = "[Assemblies]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Configuration", TableName = "[Configuration]", TableUpdateKey = "Name"},
                new WebStoreTable() { Name = "Projects", TableName = "[Projects]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Steps", TableName = "[Steps]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "StepStatistics", TableName = "[StepStatistics]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "StepHistory", TableName = "[StepHistory]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Triggers", TableName = "[Triggers]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "ProjectTriggers", TableName = "[ProjectTriggers]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Users", TableName = "[Users]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Instance", TableName = "[Instance]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Logs", TableName = "[Logs]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Services", TableName = "[Services]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Registry", TableName = "[Registry]", TableUpdateKey = "Name"},
                new WebStoreTable() { Name = "Groups", TableName = "[Groups]", TableUpdateKey = "ID"},
                new WebStoreTable() { Name = "Dashboards", TableName = "[Dashboards]", TableUpdateKey = "ID"}
            };
        }

        /// <summary>
        /// Lookup is case-insensitive, so "steps" finds Steps. An unknown or null name throws
        /// ArgumentException instead of returning null, and every public data method relies on
        /// that.
        /// </summary>
        public WebStoreTable StoreTableGet(string list)
        {
            foreach(var item in StoreTableGetList())
            {
                if (item.Name.Equals(list, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            throw new ArgumentException($"List '{list}' does not exist.");
        }

        public WebStoreTableSchema StoreTableGetSchema(WebStoreTable st)
        {
            var query = new Massive.DynamicModel(_settingsService.DBConnectionString);

            ////Make sure the table name is stripped of any Square Brackets, these can be included if we are using the
            ////id endpoint and have not removed the legacy client.
            var tableName = RemoveTableNameSquareBrackets(st.TableName);
            
            // Collects the primary-key column names for the table, leaving out WS_ID, so that
            // column is never flagged Unique.
            var keyQueryResult = query.Query("SELECT KEY_COLUMN_USAGE.* FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE INNER JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS ON TABLE_CONSTRAINTS.CONSTRAINT_NAME = KEY_COLUMN_USAGE.CONSTRAINT_NAME  " +
                                                                                  $"WHERE TABLE_CONSTRAINTS.CONSTRAINT_TYPE = 'PRIMARY KEY' AND KEY_COLUMN_USAGE.COLUMN_NAME <> 'WS_ID' AND KEY_COLUMN_USAGE.TABLE_NAME=@0", tableName);

            var instance = new WebStoreTableSchema();
            instance.Columns = query.Query($"SELECT ORDINAL_POSITION, COLUMN_NAME,DATA_TYPE,IS_NULLABLE, CHARACTER_MAXIMUM_LENGTH FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME=@0", tableName).
                                     Select((s) => ToWebStoreTableColumn(s, keyQueryResult)).
                                     ToList();

            // A table that returns no columns leaves the update key and its type unset.
            if (instance.Columns.Any())
            {
                instance.UpdateKeyColumn = st.TableUpdateKey;
                // Throws InvalidOperationException if no column name equals the update key
                // exactly, since the comparison is case-sensitive.
                instance.UpdateKeyColumnDataType = instance.Columns.First((p) => p.Name == instance.UpdateKeyColumn).DataType;
            }

            // Only Steps rows get blob formats. The {Name} and {ID} placeholders stand for the
            // row's own values.
            if (st.Name.Equals("Steps", StringComparison.OrdinalIgnoreCase))
            {
                instance.BlobNameColumnFormat = "{Name}.dsprj";
                instance.BlobUrlFormat = "/steps/download/{ID}";
            }

            return instance;
        }

        /// <summary>
        /// When options.ID is set, this returns at most one row matched on the update key and
        /// ignores Filter, OrderBy, Limit and Page. The totals are then fixed at one rather than
        /// counted.
        /// </summary>
        public WebStoreResult StoreTableGet(string list, WebStoreOptions options)
        {
            var st = StoreTableGet(list);
            if (!string.IsNullOrEmpty(options.ID))
            {
                var table = new DynamicModel(_settingsService.DBConnectionString, st.TableName, st.TableUpdateKey);
                var items = table.All($"[{st.TableUpdateKey}]=@0", "", 1, EnsureColumnList(options.Columns), options.ID);

                return new WebStoreResult()
                {
                    Name = st.Name,
                    Items = items,
                    TotalItems = 1,
                    TotalPages = 1
                };
            }

            ////Advanced querying
            var filter = options.Filter;
            var sort = options.OrderBy;

            ////parameterize the filter and order by to avoid sql injection vulnerabilities.
            ////Only allow filters for our actual columns - After verifying there is actual filter/order portions to verify to save time for simple queries.
            if ((!string.IsNullOrEmpty(filter)) || (!string.IsNullOrEmpty(sort)))
            {
                // The schema query runs only when a filter or order is given, so plain paged reads
                // skip it.
                var stSchema = StoreTableGetSchema(st);

                if (!string.IsNullOrEmpty(filter))
                {
                    var tokens = FilterExpression.TokenFilter(filter);
                    // Tokens are checked against the table's column names. A failed check throws
                    // ArgumentException before any data query runs.
                    if (!FilterExpression.ValidateTokens(stSchema.Columns.Select((s) => s.Name).ToList(), tokens))
                    {
                        throw new ArgumentException("Filter Expression is Invalid.");
                    }

                    filter = FilterExpression.ToSQL(tokens);
                }

                if (!string.IsNullOrEmpty(sort))
                {
                    var tokens = OrderByExpression.TokenFilter(sort);
                    if (!OrderByExpression.ValidateTokens(stSchema.Columns.Select((s) => s.Name).ToList(), tokens))
                    {
                        throw new ArgumentException("OrderBy Expression is Invalid.");
                    }

                    sort = OrderByExpression.ToSQL(tokens);
                }
            }


            var dataTable = new DynamicModel(_settingsService.DBConnectionString, st.TableName, st.TableUpdateKey);
            // Limit and Page go straight to Paged, which returns the rows of that page together
            // with the total count of matching rows.
            var result = dataTable.Paged(filter, sort, EnsureColumnList(options.Columns), options.Limit, options.Page);

            var pagedResult = new WebStoreResult()
            {
                Name = st.Name,
                Items = result.Items,
                TotalItems = result.TotalRecords,
                TotalPages = result.TotalRecords / options.Limit
            };

            // Rounds TotalPages up. For example, 45 records at Limit 20 give 45 / 20 = 2, and the
            // remainder of 5 adds one page, for 3.
            if (pagedResult.TotalItems % options.Limit > 0)
            {
                pagedResult.TotalPages += 1;
            }
            
            return pagedResult;
        }

        /// <summary>
        /// Returns rows whose Column value is one of options.Filters, with each value sent as its
        /// own numbered parameter.
        /// </summary>
        public IEnumerable<object> StoreTableGet(string list, WebStoreFilter options)
        {
            var st = StoreTableGet(list);
            var tokens = string.Empty;
            // Builds one placeholder per value, so three filters give "@0,@1,@2", matching
            // positions in the argument array.
            for(var i=0; i < options.Filters.Count; i++)
            {
                if (i>0)
                {
                    tokens += ",";
                }
                tokens += $"@{i}";
            }

            var table = new DynamicModel(_settingsService.DBConnectionString, st.TableName, st.TableUpdateKey);
            // The column name is bracketed with any ] doubled, so a]b becomes [a]]b].
            return table.All($"[{options.Column?.Replace("]", "]]")}] IN ({tokens})", "", 0, EnsureColumnList(options.Columns), options.Filters.ToArray());
        }

        public DateTime? LastChange(string list)
        {
            var st = StoreTableGet(list);
            var table = new DynamicModel(_settingsService.DBConnectionString, st.TableName, st.TableUpdateKey);

            // Takes the latest value across both Created and Updated for the whole table, so an
            // update newer than any creation counts. The table must have both columns.
            var lc = table.Scalar($"SELECT MAX(LC) AS LC FROM (SELECT [Created] AS LC FROM {st.TableName} UNION SELECT [Updated] AS LC FROM {st.TableName}) T1");
            if (lc == null)
            {
                return null;
            }

            return (DateTime)lc;
        }

        public IList<object> Add(string list, WebStoreItems items)
        {
            var st = StoreTableGet(list);
            var dm = new DynamicModel(_settingsService.DBConnectionString, st.TableName, st.TableUpdateKey);
            // Creates one insert command per item and returns the model's ExecuteScalar results
            // for those commands as a list.
            return dm.ExecuteScalar<object>(items.Items.Select((o) => dm.CreateInsertCommand(o)));
        }

        public void Update(string list, WebStoreItems items)
        {
            var st = StoreTableGet(list);
            var dm = new DynamicModel(_settingsService.DBConnectionString, st.TableName, st.TableUpdateKey);
            // Each item must carry its key under the update-key column name, for example Name for
            // Configuration rows. That value selects the row to update.
            dm.Execute(items.Items.Select((o) => dm.CreateUpdateCommand(o, o[st.TableUpdateKey])));
        }

        public void Delete(string list, WebStoreItems items)
        {
            var st = StoreTableGet(list);
            var dm = new DynamicModel(_settingsService.DBConnectionString, st.TableName, st.TableUpdateKey);
            // Deletes by the key value read from each item; the item's other fields are not used.
            dm.Execute(items.Items.Select((o) => dm.CreateDeleteCommand($"[{st.TableUpdateKey}]=@0", null, o[st.TableUpdateKey])));
        }
        
        /// <summary>
        /// Turns a comma-separated column list into bracketed, escaped names. Null or empty gives
        /// *, and * is kept as is. For example, "ID, Name,,a]b" becomes "[ID],[Name],[a]]b]": the
        /// empty entry is dropped and the names are trimmed.
        /// </summary>
        private static string EnsureColumnList(string columns)
        {
            if (string.IsNullOrEmpty(columns))
            {
                return "*";
            }
            if (columns.Equals("*"))
            {
                return columns;
            }

            var sb = new StringBuilder();
            var comma = false;
            foreach (var item in columns.Split(','))
            {
                if (!string.IsNullOrEmpty(item))
                {
                    if (comma)
                    {
                        sb.Append(",");
                    }
                    sb.AppendFormat("[{0}]", item.Trim().Replace("]", "]]"));
                    comma = true;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Recursively strips every leading [ and then every trailing ], so "[[Steps]]" becomes
        /// Steps. A null or empty name comes back unchanged.
        /// </summary>
        private static string RemoveTableNameSquareBrackets(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                if (name.StartsWith("["))
                {
                    return RemoveTableNameSquareBrackets(name.Substring(1));
                }
                if (name.EndsWith("]"))
                {
                    return RemoveTableNameSquareBrackets(name.Substring(0, name.Length-1));
                }
            }

            return name;
        }

        /// <summary>
        /// Maps a SQL Server DATA_TYPE name to a .NET type name, ignoring case. Any type not
        /// listed, such as nvarchar, date or datetime2, maps to System.String.
        /// </summary>
        private static string SqlTypeToNetType(string name)
        {
            ////System.String, System.DateTime, System.Guid, System.Boolean, System.Int32, System.Int64, System.Byte[], System.Double, System.Int16, System.Byte, System.Decimal
            switch (name.ToLower())
            {
                case "datetime": return "System.DateTime";
                case "uniqueidentifier": return "System.Guid";
                case "bit": return "System.Boolean";
                case "smallint": return "System.Int16";
                case "tinyint": return "System.Byte";
                case "image": return "System.Byte[]";
                case "int": return "System.Int32";
                case "bigint": return "System.Int64";
                case "float": return "System.Double";
                case "decimal": return "System.Decimal";
            }

            return "System.String";
        }

        private WebStoreTableColumn ToWebStoreTableColumn(IDictionary<string, object> value, IEnumerable<IDictionary<string, object>> keys)
        {
            var name = (string)value["COLUMN_NAME"];
            var dataType = (string)value["DATA_TYPE"];
            var allowNull = (string)value["IS_NULLABLE"];
            // A null length, as non-character columns report, becomes -1. That is the same value
            // SQL Server reports for max-length types such as nvarchar(max).
            var maxLen = Convert.ToInt32(value["CHARACTER_MAXIMUM_LENGTH"] ?? -1);

            // AllowNull is false only when IS_NULLABLE is exactly NO. Unique is true for each
            // primary-key column, so every column of a composite key is flagged.
            return new WebStoreTableColumn()
            {
                Name = name,
                DataType = SqlTypeToNetType(dataType),
                AllowNull = allowNull != "NO",
                MaxLength = maxLen,
                Unique = keys.Any((k) => (string)k["COLUMN_NAME"] == name)
            };
        }
    }
}
