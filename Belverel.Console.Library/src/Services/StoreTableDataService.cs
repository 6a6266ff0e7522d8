/*
 * Creates, describes, queries and removes user-defined SQL Server tables, and keeps metadata about
 * them in two registries: one row per table and one row per column. The registries are reached
 * through DynamicModels models built from the connection string service. Each physical table is
 * reached through a DynamicModel built on DBConnectionString. StoreTableCreateAsync runs the
 * CREATE TABLE first, then records the table, whose new ID links the column rows inserted after
 * it. The data methods (GetAsync, InAsync, AddAsync, UpdateAsync, DeleteAsync) first look up the
 * registry row by name, then work on the physical table it names, checking requested columns
 * against the recorded schema. Most metadata methods log a DbException through LogService and
 * rethrow it.
 */
using Microsoft.Data.SqlClient;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Massive;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Belverel.Console.Library.Services
{
	public class StoreTableDataService : IStoreTableDataService
	{
		/// <summary>
		/// Used in two ways: handed whole to DynamicModels for the registry models, and read
		/// through GetConnectionString for the physical tables.
		/// </summary>
		private readonly IConnectionStringService ConnectionStringService;

		private readonly ILogService LogService;

		private readonly ISettings Settings;

		private readonly ISecurityService SecurityService;

		public StoreTableDataService(
			IConnectionStringService connectionStringService,
			ISettings settings,
			ILogService logService,
			ISecurityService securityService
		)
		{
			ConnectionStringService = connectionStringService;
			LogService = logService;
			Settings = settings;
			SecurityService = securityService;
		}

		/// <summary>
		/// Maps a registry row to a StoreTable by column key. The direct casts mean a NULL in any
		/// of these columns, which arrives as DBNull, throws InvalidCastException. ObjectType and
		/// SecurityMode are stored as int and cast to their enums.
		/// </summary>
		private StoreTable ToStoreTable(IDictionary<string, object> value)
		{
			return new StoreTable()
			{
				ID = (int)value["ID"],
				Name = (string)value["Name"],
				TableName = (string)value["TableName"],
				Content1 = (string)value["Content1"],
				ObjectType = (StoreTableObjectType)(int)value["ObjectType"],
				SecurityMode = (StoreTableSecurityMode)(int)value["SecurityMode"],
				Created = (DateTime)value["Created"],
				Updated = (DateTime)value["Updated"]
			};
		}

		/// <summary>
		/// Maps a column-registry row to a StoreTableColumn; the database column "Name" becomes
		/// ColumnName. The three flags go through Convert.ToBoolean, so they accept a bit or a
		/// numeric value, while Index and Length must be ints.
		/// </summary>
		private StoreTableColumn ToStoreColumn(IDictionary<string, object> value)
		{
			return new StoreTableColumn()
			{
				ID = (int)value["ID"],
				Index = (int)value["Index"],
				ColumnName = (string)value["Name"],
				DisplayName = (string)value["DisplayName"],
				ValueTransform = (string)value["ValueTransform"],
				DataType = (string)value["DataType"],
				Length = (int)value["Length"],
				AllowNull = Convert.ToBoolean(value["AllowNull"]),
				Unique = Convert.ToBoolean(value["Unique"]),
				System = Convert.ToBoolean(value["System"])
			};
		}

		/// <summary>
		/// Loads every registry row with no filter, ordered by [Name], and maps each row; if there
		/// are none, the list comes back empty.
		/// </summary>
		public async Task<ICollection<StoreTable>> StoreTableGetListAsync()
		{
			var result = new List<StoreTable>();

			try
			{
				var data = await DynamicModels.StoreTableModel(ConnectionStringService).AllAsync("", "[Name]").ConfigureAwait(false);

				foreach (IDictionary<string, object> d in data)
				{
					result.Add(ToStoreTable(d));
				}
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}

			return result;
		}

		/// <summary>
		/// Looks a table up by its registered name, asking for at most one row. It returns the
		/// first mapped row, or null when nothing matches.
		/// </summary>
		public async Task<StoreTable> StoreTableGetAsync(string name)
		{
			try
			{
				var data = await DynamicModels.StoreTableModel(ConnectionStringService).AllAsync("[Name]=@0", "", 1, "*", name).ConfigureAwait(false);

				foreach (IDictionary<string, object> d in data)
				{
					return ToStoreTable(d);
				}
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
			return null;
		}

		/// <summary>
		/// Same as the name lookup but keyed on [ID]. It passes limit 0 instead of 1, yet the loop
		/// still returns only the first row.
		/// </summary>
		public async Task<StoreTable> StoreTableGetAsync(int id)
		{
			try
			{
				var data = await DynamicModels.StoreTableModel(ConnectionStringService).AllAsync("[ID]=@0", "", 0, "*", id).ConfigureAwait(false);

				foreach (IDictionary<string, object> d in data)
				{
					return ToStoreTable(d);
				}
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
			return null;
		}

		/// <summary>
		/// Counts the rows of the physical table named in the registry. A null scalar gives 0.
		/// </summary>
		public async Task<int> StoreTableGetRowCountAsync(StoreTable table)
		{
			try
			{
				var count = await DynamicModels.Any(GetConnectionString()).ScalarAsync("SELECT COUNT(*) FROM " + table.TableName).ConfigureAwait(false);

				if (count != null)
				{
					return Convert.ToInt32(count);
				}
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
			return 0;
		}

		/// <summary>
		/// Writes back Name, Content1, TableName and SecurityMode and stamps Updated with UtcNow.
		/// ObjectType and Created are not sent, so they keep their stored values.
		/// </summary>
		public async Task StoreTableUpdateAsync(StoreTable storeTable)
		{
			try
			{
				await DynamicModels.StoreTableModel(ConnectionStringService).UpdateAsync(new
				{
					Name = storeTable.Name,
					Content1 = storeTable.Content1,
					TableName = storeTable.TableName,
					SecurityMode = (int)storeTable.SecurityMode,
					Updated = DateTime.UtcNow
				}, storeTable.ID).ConfigureAwait(false);
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Removes in three steps: the physical table (for Table objects only), then its column
		/// rows, then the registry row. An ID of 0 is rejected before anything touches the
		/// database.
		/// </summary>
		public async Task StoreTableDeleteAsync(StoreTable storeTable)
		{
			if (storeTable.ID == 0)
			{
				throw new ArgumentException("Table ID must be set");
			}

			try
			{
				if (storeTable.ObjectType == StoreTableObjectType.Table)
				{
					var dm = new DynamicModel(GetConnectionString(), storeTable.TableName, storeTable.TableUpdateKey);

					// The name is used twice. Inside N'...' it is a string literal for object_id,
					// so single quotes are doubled. After DROP TABLE it is used as stored. IF
					// EXISTS lets a table that is already gone pass without error.
					await dm.ExecuteAsync(string.Format("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsUserTable') = 1) DROP TABLE {1}", storeTable.TableName?.Replace("'", "''"), storeTable.TableName)).ConfigureAwait(false);
				}
				await DynamicModels.StoreTableColumnsModel(ConnectionStringService).DeleteAsync(null, "StoreTableID=@0", storeTable.ID).ConfigureAwait(false);
				await DynamicModels.StoreTableModel(ConnectionStringService).DeleteAsync(storeTable.ID).ConfigureAwait(false);
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Returns true only when sysobjects lists the registered name as a view. A plain table or
		/// a missing object gives false.
		/// </summary>
		public async Task<bool> StoreTableCheckIsViewAsync(StoreTable storeTable)
		{
			try
			{
				var dm = new DynamicModel(GetConnectionString(), storeTable.TableName, storeTable.TableUpdateKey);

				var data = await dm.QueryAsync(string.Format("SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsView')=1", storeTable.TableName?.Replace("'", "''"))).ConfigureAwait(false);

				return data.FirstOrDefault() != null;
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Inserts the registry row and copies the returned key into table.ID. Callers such as
		/// StoreTableCreateAsync depend on that ID afterwards. If the insert returns null or
		/// DBNull, ID keeps its old value.
		/// </summary>
		public async Task StoreTableAddAsync(StoreTable table)
		{
			try
			{
				var value = await DynamicModels.StoreTableModel(ConnectionStringService).InsertAsync(new
				{
					Name = table.Name,
					Content1 = table.Content1,
					TableName = table.TableName,
					ObjectType = (int)table.ObjectType,
					SecurityMode = (int)table.SecurityMode
				}).ConfigureAwait(false);

				if (value != null && value != DBNull.Value)
				{
					table.ID = Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Returns the recorded columns of one table sorted by Index. System columns are stored
		/// with Index 0, so they come before user columns, which are numbered from 1.
		/// </summary>
		public async Task<IList<StoreTableColumn>> StoreTableGetColumnsAsync(StoreTable storeTable)
		{
			try
			{
				var result = new List<StoreTableColumn>();

				try
				{
					var data = await DynamicModels.StoreTableColumnsModel(ConnectionStringService).AllAsync("[StoreTableID]=@0", "", 0, "*", storeTable.ID).ConfigureAwait(false);

					result.AddRange(data.Select(c => ToStoreColumn(c)).OrderBy(c => c.Index));
				}
				catch (DbException exception)
				{
					LogService.LogEvent(exception);
					throw;
				}
				return result;
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Builds the schema handed to callers from the column registry. Each DataType is
		/// normalised through GetColumnType, and the update key is always reported as WS_ID of type
		/// System.Int32.
		/// </summary>
		public async Task<WebStoreTableSchema> StoreTableGetSchemaAsync(StoreTable storeTable)
		{
			try
			{
				var result = new WebStoreTableSchema();

				try
				{
					var columns = StoreTableGetColumnsAsync(storeTable).ConfigureAwait(false);

					foreach (var d in (await columns).OrderBy(c => c.Index))
					{
						result.Columns.Add(new WebStoreTableColumn()
						{
							Name = d.ColumnName,
							DataType = GetColumnType(d.DataType),
							AllowNull = d.AllowNull,
							MaxLength = d.Length,
							Unique = d.Unique,
							System = d.System
						});
					}
				}
				catch (DbException exception)
				{
					LogService.LogEvent(exception);
					throw;
				}

				result.UpdateKeyColumn = "WS_ID";
				result.UpdateKeyColumnDataType = typeof(int).ToString();

				return result;
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Creates a physical table from a WebStoreTable and then records it. Missing TableName, no
		/// columns at all, or only reserved column names throw ArgumentException before any SQL
		/// runs.
		/// </summary>
		public async Task<bool> StoreTableCreateAsync(WebStoreTable storeTable)
		{
			try
			{
				if (string.IsNullOrEmpty(storeTable.TableName))
				{
					throw new ArgumentException("TableName must be set");
				}

				if (storeTable.Columns == null || storeTable.Columns.Count == 0)
				{
					throw new ArgumentException("Table must have columns");
				}

				// Normalises the name to one bracketed form. For example, "orders" and "[orders]"
				// both become "[orders]", and that form is stored as the registry TableName.
				var tableName = QuoteTableName(storeTable.TableName);

				// Caller columns whose names match a reserved name (compared case-insensitively)
				// are dropped, because the five fixed columns below are always added.
				var columns = storeTable.Columns.Where(c => !IsSystemColumn(c.Name)).ToList();

				if (columns.Count == 0)
				{
					throw new ArgumentException("Table must have columns");
				}

				var sql = new StringBuilder();

				sql.AppendFormat("CREATE TABLE {0} (\r\n", tableName);
				// Every created table gets the same five leading columns. WS_ID is the identity
				// clustered primary key that GetAsync, UpdateAsync and DeleteAsync use as the
				// update key.
				sql.AppendLine("[WS_ID] int IDENTITY(1, 1) PRIMARY KEY CLUSTERED NOT NULL,");
				sql.AppendLine("[WS_UID] uniqueidentifier DEFAULT(newid()) NOT NULL,");
				sql.AppendLine("[WS_Created] datetime DEFAULT(getutcdate()) NOT NULL,");
				sql.AppendLine("[WS_Updated] datetime DEFAULT(getutcdate()) NOT NULL,");
				sql.Append("[WS_Partition] int DEFAULT(0) NOT NULL");

				foreach (var item in columns)
				{
					// Columns with an empty name are skipped in the DDL.
					if (!string.IsNullOrEmpty(item.Name))
					{
						sql.Append(",\r\n");

						// Brackets the column name and doubles any "]" so the name stays one
						// identifier.
						sql.AppendFormat("[{0}] ", item.Name.Replace("]", "]]"));

						// Maps a .NET type name to a SQL type. Fixed-width types set MaxLength to
						// 0 on the caller's object, and that 0 is the Length recorded in the
						// column registry below. A NOT NULL column gets a default so existing and
						// omitted values are filled.
						switch (item.DataType)
						{
							case "System.DateTime":
								item.MaxLength = 0;
								sql.Append("datetime");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(getutcdate())");
								}
								break;
							case "System.Guid":
								item.MaxLength = 0;
								sql.Append("uniqueidentifier");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(newid())");
								}
								break;
							case "System.Boolean":
								item.MaxLength = 0;
								sql.Append("bit");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(0)");
								}
								break;
							// Binary data maps to image and gets no default even when NOT NULL.
							case "System.Byte[]":
								item.MaxLength = 0;
								sql.Append("image");
								break;
							case "System.Byte":
								item.MaxLength = 0;
								sql.Append("tinyint");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(0)");
								}
								break;
							case "System.Int16":
								item.MaxLength = 0;
								sql.Append("smallint");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(0)");
								}
								break;
							case "System.Int32":
								item.MaxLength = 0;
								sql.Append("int");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(0)");
								}
								break;
							case "System.Int64":
								item.MaxLength = 0;
								sql.Append("bigint");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(0)");
								}
								break;
							case "System.Decimal":
								item.MaxLength = 0;
								sql.Append("decimal(38, 8)");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(0)");
								}
								break;
							case "System.Single":
								item.MaxLength = 0;
								sql.Append("real");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(0)");
								}
								break;
							case "System.Double":
								item.MaxLength = 0;
								sql.Append("float");
								if (!item.AllowNull)
								{
									sql.Append(" DEFAULT(0)");
								}
								break;
							// Any other DataType string, including System.String or an unknown
							// name, becomes nvarchar. Unique columns are capped at 1000 so they
							// can sit in the unique constraint: 50 gives nvarchar(50), while 5000
							// or 0 gives nvarchar(1000). Non-unique columns keep lengths 1 to 999
							// exactly, and anything else becomes nvarchar(max), so 1000 gives max.
							default:
								if (item.Unique)
								{
									if (item.MaxLength > 1000 || item.MaxLength <= 0)
									{
										sql.AppendFormat("nvarchar({0})", 1000);
									}
									else
									{
										sql.AppendFormat("nvarchar({0})", item.MaxLength);
									}
								}
								else
								if (item.MaxLength > 0 && item.MaxLength < 1000)
								{
									sql.AppendFormat("nvarchar({0})", item.MaxLength);
								}
								else
								{
									sql.AppendFormat("nvarchar(max)");
								}
								break;
						}

						// A unique column is always NOT NULL, whatever AllowNull says.
						sql.Append(item.AllowNull && !item.Unique ? " NULL" : " NOT NULL");
					}
				}

				// All unique columns go into a single constraint, so they are unique as a
				// combination, not one by one. The constraint name is IX_ plus eight hex digits
				// taken from the hash of a new Guid.
				if (columns.Any(c => c.Unique))
				{
					sql.Append(",\r\n");
					sql.AppendFormat("CONSTRAINT [IX_{0}] UNIQUE NONCLUSTERED (", Guid.NewGuid().GetHashCode().ToString("X8"));

					var added = false;

					foreach (var c in storeTable.Columns.Where(c => c.Unique))
					{
						if (added)
						{
							sql.Append(", ");
						}
						sql.AppendFormat("[{0}]", c.Name?.Replace("]", "]]"));
						added = true;
					}

					sql.Append(")\r\n");
				}

				sql.AppendFormat(")\r\n");

				// The DDL runs before any registry write. A failure here leaves the registry
				// untouched, and nothing undoes the CREATE TABLE if a later step fails.
				await new DynamicModel(GetConnectionString(), tableName, storeTable.TableUpdateKey).ExecuteAsync(sql.ToString()).ConfigureAwait(false);

				// The registered name is trimmed and lowercased, and every new table starts as
				// AuthenticatedReadWrite.
				var store_table = new StoreTable
				{
					Name = storeTable.Name?.Trim()?.ToLower(),
					Content1 = storeTable.Content1?.Trim(),
					TableName = tableName,
					ObjectType = StoreTableObjectType.Table,
					SecurityMode = StoreTableSecurityMode.AuthenticatedReadWrite,
					Created = DateTimeHelper.UtcNow,
					Updated = DateTimeHelper.UtcNow
				};

				// Must come before the column rows, because it fills store_table.ID, which each
				// column row refers to.
				await StoreTableAddAsync(store_table).ConfigureAwait(false);

				var dm = DynamicModels.StoreTableColumnsModel(ConnectionStringService);

				// Column rows are first built as commands and then sent together in a single
				// ExecuteAsync call.
				var insert_commands = new List<SqlCommand>();

				// The five system column rows all use Index 0 and System = true, so
				// StoreTableGetColumnsAsync sorts them first and StoreTableColumnAddAsync leaves
				// them out of its count.
				insert_commands.Add(dm.CreateInsertCommand(new
				{
					StoreTableID = store_table.ID,
					Index = 0,
					Name = "WS_ID",
					DataType = typeof(int).FullName,
					AllowNull = false,
					Unique = true,
					System = true
				}, false));
				insert_commands.Add(dm.CreateInsertCommand(new
				{
					StoreTableID = store_table.ID,
					Index = 0,
					Name = "WS_UID",
					DataType = typeof(Guid).FullName,
					AllowNull = false,
					Unique = false,
					System = true
				}, false));
				insert_commands.Add(dm.CreateInsertCommand(new
				{
					StoreTableID = store_table.ID,
					Index = 0,
					Name = "WS_Created",
					DataType = typeof(DateTime).FullName,
					AllowNull = false,
					Unique = false,
					System = true
				}, false));
				insert_commands.Add(dm.CreateInsertCommand(new
				{
					StoreTableID = store_table.ID,
					Index = 0,
					Name = "WS_Updated",
					DataType = typeof(DateTime).FullName,
					AllowNull = false,
					Unique = false,
					System = true
				}, false));

				insert_commands.Add(dm.CreateInsertCommand(new
				{
					StoreTableID = store_table.ID,
					Index = 0,
					Name = "WS_Partition",
					DataType = typeof(int).FullName,
					AllowNull = false,
					Unique = false,
					System = true
				}, false));

				// User columns are numbered from 1 in the order given. For example, three columns
				// get Index 1, 2 and 3.
				var c_index = 1;

				foreach (var col in columns)
				{
					// Length is read after the type switch, so fixed-width columns record 0 and
					// strings record the length the caller asked for.
					insert_commands.Add(dm.CreateInsertCommand(new
					{
						StoreTableID = store_table.ID,
						Index = c_index++,
						col.Name,
						col.DataType,
						Length = col.MaxLength,
						col.AllowNull,
						col.Unique
					}, false));
				}

				await dm.ExecuteAsync(insert_commands).ConfigureAwait(false);

				return true;
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Empties a physical table and refreshes its statistics. For views and other non-table
		/// objects it does nothing, yet it still returns true.
		/// </summary>
		public async Task<bool> StoreTableTruncateAsync(StoreTable storeTable)
		{
			if (storeTable.ID == 0)
			{
				throw new ArgumentException("Table ID must be set");
			}

			try
			{
				if (storeTable.ObjectType == StoreTableObjectType.Table)
				{
					var dm = new DynamicModel(GetConnectionString(), storeTable.TableName, storeTable.TableUpdateKey);

					await dm.ExecuteAsync(string.Format("TRUNCATE TABLE {0}", storeTable.TableName)).ConfigureAwait(false);

					await dm.ExecuteAsync(string.Format("UPDATE STATISTICS {0}", storeTable.TableName)).ConfigureAwait(false);
				}

				return true;
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Adds one column to a physical table, using the same type mapping and NULL rules as
		/// StoreTableCreateAsync, and then records it. For non-table objects nothing is changed and
		/// false is returned.
		/// </summary>
		public async Task<bool> StoreTableColumnAddAsync(StoreTable storeTable, WebStoreTableColumn column)
		{
			if (storeTable.ID == 0)
			{
				throw new ArgumentException("Table ID must be set");
			}

			try
			{
				if (storeTable.ObjectType == StoreTableObjectType.Table)
				{
					var dm = new DynamicModel(GetConnectionString(), storeTable.TableName, storeTable.TableUpdateKey);

					var sql = new StringBuilder();

					sql.AppendFormat("ALTER TABLE {0} ADD [{1}] ", storeTable.TableName, column.Name?.Replace("]", "]]"));

					switch (column.DataType)
					{
						case "System.DateTime":
							column.MaxLength = 0;
							sql.Append("datetime");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(getutcdate())");
							}
							break;
						case "System.Guid":
							column.MaxLength = 0;
							sql.Append("uniqueidentifier");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(newid())");
							}
							break;
						case "System.Boolean":
							column.MaxLength = 0;
							sql.Append("bit");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(0)");
							}
							break;
						case "System.Byte[]":
							column.MaxLength = 0;
							sql.Append("image");
							break;
						case "System.Byte":
							column.MaxLength = 0;
							sql.Append("tinyint");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(0)");
							}
							break;
						case "System.Int16":
							column.MaxLength = 0;
							sql.Append("smallint");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(0)");
							}
							break;
						case "System.Int32":
							column.MaxLength = 0;
							sql.Append("int");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(0)");
							}
							break;
						case "System.Int64":
							column.MaxLength = 0;
							sql.Append("bigint");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(0)");
							}
							break;
						case "System.Decimal":
							column.MaxLength = 0;
							sql.Append("decimal(38, 8)");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(0)");
							}
							break;
						case "System.Single":
							column.MaxLength = 0;
							sql.Append("real");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(0)");
							}
							break;
						case "System.Double":
							column.MaxLength = 0;
							sql.Append("float");
							if (!column.AllowNull)
							{
								sql.Append(" DEFAULT(0)");
							}
							break;
						default:
							if (column.Unique)
							{
								if (column.MaxLength > 1000 || column.MaxLength <= 0)
								{
									sql.AppendFormat("nvarchar({0})", 1000);
								}
								else
								{
									sql.AppendFormat("nvarchar({0})", column.MaxLength);
								}
							}
							else
							if (column.MaxLength > 0 && column.MaxLength < 1000)
							{
								sql.AppendFormat("nvarchar({0})", column.MaxLength);
							}
							else
							{
								sql.AppendFormat("nvarchar(max)");
							}
							break;
					}

					sql.Append(column.AllowNull && !column.Unique ? " NULL" : " NOT NULL");

					await dm.ExecuteAsync(sql.ToString()).ConfigureAwait(false);

					// The registry is read after the ALTER so the new column can be placed last.
					// For example, with three user columns already recorded, the new row gets
					// Index 4.
					var columns = await StoreTableGetColumnsAsync(storeTable).ConfigureAwait(false);

					// The registry's Updated stamp and the new column row are written in one
					// ExecuteAsync call.
					await DynamicModels.Any(ConnectionStringService).ExecuteAsync(new[]
					{
						DynamicModels.StoreTableModel(ConnectionStringService).CreateUpdateCommand(new
						{
							Updated = DateTime.UtcNow
						}, storeTable.ID),
						DynamicModels.StoreTableColumnsModel(ConnectionStringService).CreateInsertCommand(new
						{
							StoreTableID = storeTable.ID,
							Index = columns.Count(c => c.System == false) + 1,
							Name = column.Name,
							DataType = column.DataType,
							Length = column.MaxLength,
							AllowNull = column.AllowNull,
							Unique = column.Unique,
						},
						false)
					}).ConfigureAwait(false);

					return true;
				}
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
			return false;
		}

		/// <summary>
		/// Drops a user column from a physical table and deletes its registry row. Columns flagged
		/// System are refused before any database work.
		/// </summary>
		public async Task<bool> StoreTableColumnDropAsync(StoreTable storeTable, WebStoreTableColumn column)
		{
			if (storeTable.ID == 0)
			{
				throw new ArgumentException("Table ID must be set");
			}

			if (column.System)
			{
				throw new ArgumentException("Cannot drop System Columns");
			}

			try
			{
				if (storeTable.ObjectType == StoreTableObjectType.Table)
				{
					var dm = new DynamicModel(GetConnectionString(), storeTable.TableName, storeTable.TableUpdateKey);

					// Finds the default constraints on the column; @0 is the table name and @1 the
					// column name. SQL Server will not drop a column while a default still refers
					// to it, and NOT NULL columns created here carry one.
					var sql = "select name from sys.default_constraints where parent_object_id = object_id(@0) AND type = 'D' AND parent_column_id = (select column_id from sys.columns where object_id = object_id(@0) and name = @1)";

					foreach (IDictionary<string, object> d in await dm.QueryAsync(sql, storeTable.TableName, column.Name).ConfigureAwait(false))
					{
						// Each default constraint is dropped before the column itself.
						await dm.ExecuteAsync(string.Format("ALTER TABLE {0} DROP CONSTRAINT [{1}] ", storeTable.TableName, d["name"])).ConfigureAwait(false);
					}

					await dm.ExecuteAsync(string.Format("ALTER TABLE {0} DROP COLUMN [{1}] ", storeTable.TableName, column.Name?.Replace("]", "]]"))).ConfigureAwait(false);

					// Only the matching row is deleted; the Index values of the remaining columns
					// are left as they are.
					await DynamicModels.StoreTableColumnsModel(ConnectionStringService).DeleteAsync(null, "[StoreTableID]=@0 AND [Name]=@1", storeTable.ID, column.Name).ConfigureAwait(false);

					return true;
				}
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}

			return false;
		}

		/// <summary>
		/// Resolves the registered name to its registry row, then defers to the overload below.
		/// </summary>
		public async Task<DateTime?> LastChangeAsync(string list)
		{
			var st = await StoreTableGetAsync(list).ConfigureAwait(false);
			return await LastChangeAsync(st).ConfigureAwait(false);
		}

		public async Task<DateTime?> LastChangeAsync(StoreTable st)
		{
			var dm = new DynamicModel(GetConnectionString(), st.TableName, st.TableUpdateKey);

			// Takes the latest of all WS_Created and WS_Updated values in the table. An empty
			// table gives NULL, which returns as DBNull.
			var result = await dm.ScalarAsync($"SELECT MAX(LC) AS LC FROM (SELECT [WS_Created] AS LC FROM {st.TableName} UNION SELECT [WS_Updated] AS LC FROM {st.TableName}) T1").ConfigureAwait(false);

			if (result != null && result != DBNull.Value)
			{
				var dt = (DateTime)result;
				// Drops the milliseconds part. For example, 12:00:05.437 becomes 12:00:05.000.
				return dt.Subtract(TimeSpan.FromMilliseconds(dt.Millisecond));
			}

			// With no rows, this returns null.
			return default;
		}

		/// <summary>
		/// Returns the rows whose given column matches any of the filter values. It checks that the
		/// list exists and takes its column list from the recorded schema.
		/// </summary>
		public async Task<IEnumerable<IDictionary<string, object>>> InAsync(string list, WebStoreFilter options)
		{
			var st = await StoreTableGetAsync(list);

			if (st == null)
			{
				throw new ArgumentException("List " + list + " does not exist.");
			}

			var schema = await StoreTableGetSchemaAsync(st);

			var parameters = string.Empty;

			// Builds one placeholder per filter value. For example, three values give "@0,@1,@2",
			// bound in order from options.Filters.
			for (var i = 0; i < options.Filters.Count; i++)
			{
				if (i > 0)
				{
					parameters += ",";
				}

				parameters += $"@{i}";
			}

			var dm = new DynamicModel(GetConnectionString(), st.TableName, st.TableUpdateKey);

			return await dm.AllAsync($"[{options.Column?.Replace("]", "]]")}] IN ({parameters})", "", 0, EnsureColumnList(options.Columns, schema.Columns.Select(c => c.Name).ToArray()), options.Filters.ToArray()).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns one page of rows from a registered table, or a single row when options.ID is
		/// set. Filters and orderings are checked against the recorded column names first.
		/// </summary>
		public async Task<WebStoreResult> GetAsync(string list, WebStoreOptions options)
		{
			var st = await StoreTableGetAsync(list);

			if (st == null)
			{
				throw new ArgumentException("List " + list + " does not exist.");
			}

			var schema = await StoreTableGetSchemaAsync(st);

			// When an ID is given, a lookup on the update key with limit 1 replaces paging. The
			// totals are set to 1 without checking how many rows came back.
			if (!string.IsNullOrEmpty(options.ID))
			{
				var dm_key = new DynamicModel(GetConnectionString(), st.TableName, st.TableUpdateKey);

				var results = await dm_key.AllAsync($"[{st.TableUpdateKey}]=@0", "", 1, EnsureColumnList(options.Columns, schema.Columns.Select(c => c.Name).ToArray()), options.ID).ConfigureAwait(false);

				return new WebStoreResult()
				{
					Name = st.Name,
					Items = results,
					TotalItems = 1,
					TotalPages = 1
				};
			}

			string filterExpression = options.Filter;
			string orderByExpression = options.OrderBy;

			if (!string.IsNullOrEmpty(filterExpression) || !string.IsNullOrEmpty(orderByExpression))
			{
				if (!string.IsNullOrEmpty(filterExpression))
				{
					// The filter text is split into tokens and checked against the schema's column
					// names. Only a set that passes is turned into SQL; otherwise
					// ArgumentException is thrown.
					var fe = FilterExpression.TokenFilter(filterExpression);

					if (!FilterExpression.ValidateTokens(schema.Columns.Select(s => s.Name).ToList(), fe))
					{
						throw new ArgumentException("Filter Expression is Invalid.");
					}

					filterExpression = FilterExpression.ToSQL(fe);
				}

				if (!string.IsNullOrEmpty(orderByExpression))
				{
					// The ordering goes through the same check-then-render path as the filter.
					var fo = OrderByExpression.TokenFilter(orderByExpression);

					if (!OrderByExpression.ValidateTokens(schema.Columns.Select(s => s.Name).ToList(), fo))
					{
						throw new ArgumentException("OrderBy Expression is Invalid.");
					}

					orderByExpression = OrderByExpression.ToSQL(fo);
				}
			}

			var dm = new DynamicModel(GetConnectionString(), st.TableName, st.TableUpdateKey);

			var data = await dm.PagedAsync(filterExpression, orderByExpression, EnsureColumnList(options.Columns, schema.Columns.Select(c => c.Name).ToArray()), options.Limit, options.Page).ConfigureAwait(false);

			// TotalPages is rounded up. For example, 45 rows with Limit 20 gives 45 / 20 = 2, and
			// the remainder 5 adds one more page, so 3. A Limit of zero throws
			// DivideByZeroException in this division.
			var result = new WebStoreResult()
			{
				Name = st.Name,
				Items = data.Items,
				TotalItems = data.TotalRecords,
				TotalPages = data.TotalRecords / options.Limit
			};

			if (result.TotalItems % options.Limit > 0)
			{
				result.TotalPages += 1;
			}

			return result;
		}

		/// <summary>
		/// Inserts each item as its own command and returns one int per command from
		/// ExecuteScalarAsync. The second CreateInsertCommand argument is true exactly when the
		/// item carries its own WS_ID.
		/// </summary>
		public async Task<IList<int>> AddAsync(string list, WebStoreItems items)
		{
			var storeTable = await StoreTableGetAsync(list);

			var dm = new DynamicModel(GetConnectionString(), storeTable.TableName, storeTable.TableUpdateKey);

			return await dm.ExecuteScalarAsync<int>(items.Items.Select(o => dm.CreateInsertCommand(o, o.ContainsKey("WS_ID")))).ConfigureAwait(false);
		}

		public async Task UpdateAsync(string list, WebStoreItems items)
		{
			var storeTable = await StoreTableGetAsync(list);

			var dm = new DynamicModel(GetConnectionString(), storeTable.TableName, storeTable.TableUpdateKey);

			// Items without WS_Updated get UtcNow written into the caller's own dictionaries
			// before the commands are built.
			items.Items.ForEach(a =>
			{
				if (!a.ContainsKey("WS_Updated"))
				{
					a["WS_Updated"] = DateTimeHelper.UtcNow;
				}
			});

			// Each item is updated by the value it holds under the table's update key.
			await dm.ExecuteAsync(items.Items.Select(o => dm.CreateUpdateCommand(o, o[storeTable.TableUpdateKey]))).ConfigureAwait(false);
		}

		public async Task DeleteAsync(string list, WebStoreItems items)
		{
			var storeTable = await StoreTableGetAsync(list);

			var dm = new DynamicModel(GetConnectionString(), storeTable.TableName, storeTable.TableUpdateKey);

			// Builds one delete per item, matched on the update key with the item's key value
			// bound as @0.
			await dm.ExecuteAsync(items.Items.Select(o => dm.CreateDeleteCommand(string.Format("[{0}]=@0", storeTable.TableUpdateKey), null, o[storeTable.TableUpdateKey]))).ConfigureAwait(false);
		}

		/// <summary>
		/// Renumbers the user columns so the given column sits at a zero-based position. For
		/// example, with A, B, C, D at Index 1 to 4, moving D to position 1 gives A, D, B, C, which
		/// are rewritten as 1 to 4.
		/// </summary>
		public async Task ColumnMoveTo(StoreTable table, StoreTableColumn column, int index)
		{
			try
			{
				var items = new List<ValuePair<int, int>>();

				// Only non-system rows are read, in Index order, as pairs of ID and Index.
				foreach (IDictionary<string, object> d in await DynamicModels.StoreTableColumnsModel(ConnectionStringService).AllAsync("[StoreTableID]=@0 AND [System]=0", "[Index]", 0, "ID, [Index]", table.ID).ConfigureAwait(false))
				{
					items.Add(new ValuePair<int, int>()
					{
						Key = (int)d["ID"],
						Value = (int)d["Index"]
					});
				}

				// After the column is removed, index must be between 0 and the number of remaining
				// columns, or Insert throws. If the ID is not found, the order stays the same and
				// only the renumbering happens.
				for (var i = 0; i < items.Count; i++)
				{
					if (items[i].Key == column.ID)
					{
						var tmp = items[i];
						items.Remove(tmp);
						items.Insert(index, tmp);
						break;
					}
				}

				// Each column's Index is written back as position + 1, one update at a time, which
				// closes any gaps left by earlier drops.
				for (var i = 0; i < items.Count; i++)
				{
					await DynamicModels.StoreTableColumnsModel(ConnectionStringService).UpdateAsync(new
					{
						Index = i + 1
					}, items[i].Key).ConfigureAwait(false);
				}
			}
			catch (DbException exception)
			{
				LogService.LogEvent(exception);
				throw;
			}
		}

		/// <summary>
		/// Returns a bracketed name made of "app_" and the 32 hex digits of a new Guid, already in
		/// the form QuoteTableName produces.
		/// </summary>
		public string GetNewTableName()
		{
			return "[app_" + Guid.NewGuid().ToString("n") + "]";
		}

		private string GetConnectionString()
		{
			return ConnectionStringService.DBConnectionString;
		}

		/// <summary>
		/// Strips any existing brackets and then applies them again, with "]" doubled inside. This
		/// way a bare name and a quoted name end up the same.
		/// </summary>
		private static string QuoteTableName(string name)
		{
			using (var builder = new SqlCommandBuilder())
			{
				return builder.QuoteIdentifier(builder.UnquoteIdentifier(name));
			}
		}

		/// <summary>
		/// Returns a bracketed column list. An empty value or "*" means every schema column, for
		/// example "[WS_ID],[Name]". Otherwise the list is split on commas, empty pieces are
		/// skipped and each piece is trimmed and escaped, so " Name,,Price " gives
		/// "[Name],[Price]".
		/// </summary>
		private static string EnsureColumnList(string columns, string[] all_columns)
		{
			if (string.IsNullOrEmpty(columns) || columns.Equals("*"))
			{
				return string.Join(",", all_columns.Select(c => "[" + c + "]").ToArray());
			}

			var sb = new StringBuilder();
			bool added = false;

			foreach (var c in columns.Split(','))
			{
				if (!string.IsNullOrEmpty(c))
				{
					if (added) sb.Append(",");
					sb.AppendFormat("[{0}]", c.Trim().Replace("]", "]]"));
					added = true;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// The check ignores case, so "ws_id" is also treated as reserved.
		/// </summary>
		private static bool IsSystemColumn(string name)
		{
			if (string.Equals("WS_ID", name, StringComparison.OrdinalIgnoreCase)) return true;
			if (string.Equals("WS_UID", name, StringComparison.OrdinalIgnoreCase)) return true;
			if (string.Equals("WS_Updated", name, StringComparison.OrdinalIgnoreCase)) return true;
			if (string.Equals("WS_Created", name, StringComparison.OrdinalIgnoreCase)) return true;
			if (string.Equals("WS_Partition", name, StringComparison.OrdinalIgnoreCase)) return true;

			return false;
		}

		/// <summary>
		/// Type.GetType resolves names such as "System.Int32" from the core library. Any name it
		/// cannot resolve is reported as System.String.
		/// </summary>
		private string GetColumnType(string columnDataType)
		{
			var type = Type.GetType(columnDataType);

			if (type != null)
			{
				return type.FullName;
			}

			return typeof(string).FullName;
		}
	}
}
