namespace Belverel.DataSync
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;


	/// <summary>
	/// <h1>DataSchema</h1>
	/// Represents a Schema for a Collection of Data, which can be used to create a DataTable with the schema not Data.
	/// Used by Data Source Readers to describe how they return data.
	/// </summary>
	public class DataSchema
	{
		public List<DataSchemaItem> Map { get; set; }

		private bool ignoreCase;

		public bool IgnoreCase
		{
			get => ignoreCase;
			set => ignoreCase = value;
		}

		private bool emptyStringAndNullAreEqual;

		/// <summary>
		///  The Provider distinguishes between Null and Empty Strings 
		///  If YES then they should be considered equal
		/// </summary>
		public bool EmptyStringAndNullAreEqual
		{
			get => emptyStringAndNullAreEqual;
			set => emptyStringAndNullAreEqual = value;
		}

		private DuplicateKeyMode _duplicateKeyMode;

		/// <summary>
		///  What Happens if there are Duplicate Keys in the DataTable
		/// </summary>
		public DuplicateKeyMode DuplicateKeyMode
		{
			get => _duplicateKeyMode;
			set => _duplicateKeyMode = value;
		}

		/// <summary>
		///  Creates a new DataSchema instance
		/// </summary>
		public DataSchema()
		{
			EmptyStringAndNullAreEqual = false;
			DuplicateKeyMode = DuplicateKeyMode.IncludeFirst;
			Map = new List<DataSchemaItem>();
		}

		/// <summary>
		/// Creates a new DataSchema instance from a DataTable
		/// </summary>
		/// <param name="dt"></param>
		public DataSchema(DataTable dt) : this()
		{
			// This clears the empty list that the parameterless constructor created, so the map
			// holds only columns from the table.
			Map.Clear();

			// Duplicate what is in the DataTable!
			foreach (DataColumn col in dt.Columns)
			{
				var unique = col.Unique;

				// A column that belongs to the primary key is marked unique even when its own
				// Unique flag is false.
				foreach (DataColumn pk in dt.PrimaryKey)
				{
					if (pk.ColumnName == col.ColumnName)
					{
						unique = true;
					}
				}

				switch (col.DataType.Name)
				{
					case "String":
					case "DateTime":
					case "Guid":
					case "Int16":
					case "Int32":
					case "Int64":
					case "Double":
					case "Decimal":
					case "Byte":
					case "Boolean":
						Map.Add(new DataSchemaItem(col.ColumnName, col.DataType, unique, false, col.AllowDBNull, col.MaxLength));
						break;
					case "Single":
						Map.Add(new DataSchemaItem(col.ColumnName, typeof(Single), unique, false, col.AllowDBNull, col.MaxLength));
						break;
					default:
						// Any type not listed, such as byte[] or TimeSpan, is described as string.
						Map.Add(new DataSchemaItem(col.ColumnName, typeof(string), unique, false, col.AllowDBNull, col.MaxLength));
						break;
				}
			}
		}

		public bool HasDynamicColumns()
		{
			return Map.Find(p => p.Dynamic) != null;
		}

		public bool HasLookupColumns()
		{
			return Map.Find(p => p.Lookup) != null;
		}

		public List<DataSchemaItem> GetDynamicColumns()
		{
			return Map.FindAll(p => p.Dynamic);
		}

		public List<DataSchemaItem> GetLookupColumns()
		{
			return Map.FindAll(p => p.Lookup);
		}

		public List<DataSchemaItem> GetNonDynamicColumns()
		{
			// Ignored columns are left out here, although GetIncludedColumns returns all of them.
			return Map.FindAll(p => p.Ignore == false && p.Dynamic == false);
		}

		public List<DataSchemaItem> GetIgnoredColumns()
		{
			return Map.FindAll(p => p.Ignore);
		}

		public List<DataSchemaItem> GetIncludedColumns()
		{
			// This returns the live list rather than a copy, so changes the caller makes alter
			// this schema.
			return Map;
		}

		public List<DataSchemaItem> GetReadOnlyColumns()
		{
			return Map.FindAll(p => p.ReadOnly);
		}

		public List<DataSchemaItem> GetUniqueColumns()
		{
			return Map.FindAll(p => p.Unique);
		}

		public void ModifyMap(string name, string fromColumn, string toColumn)
		{
			var item = GetDataSchemaItem(name);
			if (item != null)
			{
				item.ColumnNameA = fromColumn;
				item.ColumnNameB = toColumn;
			}
		}

		public DataSchemaItem GetDataSchemaItem(string name)
		{
			// The name is matched exactly by case, and only the first match is returned; null
			// means no such column.
			return Map.Find(p => p.ColumnName == name);
		}

		/// <summary>
		/// Returns an empty DataTable based on this Data Schema
		/// </summary>
		/// <returns></returns>
		public DataTableStore GetDataTable()
		{
			return GetDataTable(true);
		}

		/// <summary>
		/// Returns an empty DataTable based on this Data Schema
		/// </summary>
		/// <returns></returns>
		public DataTableStore GetDataTable(bool sideIsA)
		{
			var store = new DataTableStore
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};


			foreach (var item in Map)
			{
				// The display name for the chosen side becomes the table column, and ColumnName is
				// kept as its key.
				store.Columns.Add(new DataTableStoreColumn(sideIsA ? item.ColumnDisplayNameA : item.ColumnDisplayNameB ,item.ColumnName, item.DataType)
				{
					AllowDBNull = item.AllowNull,
					ReadOnly = item.ReadOnly,
					MaxLength = item.Length,
					Unique = item.Unique
				});
			}
			return store;
		}

		/// <summary>
		/// Returns a Deep Copy of this instance
		/// </summary>
		/// <returns></returns>
		public DataSchema Copy()
		{
			var map = new DataSchema
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};

			foreach (var item in Map)
			{
				map.Map.Add(item.Copy());
			}
			return map;
		}

		/// <summary>
		/// Returns a Deep Copy of this instance with no length constraints on the fields
		/// useful to prevent truncation of data.
		/// </summary>
		/// <returns></returns>
		public DataSchema CopyNoLengthConstraints()
		{
			var map = new DataSchema
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};

			foreach (var item in Map)
			{
				// A length of -1 is passed to remove the length constraint on every column.
				map.Map.Add(item.Copy(-1));
			}
			return map;
		}

		/// <summary>
		///  Returns a Copy of this instance with just the Non Dynamic Fields
		/// </summary>
		/// <returns></returns>
		public DataSchema ToNonDynamicMap()
		{
			var map = new DataSchema
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};

			foreach (var item in GetNonDynamicColumns())
			{
				map.Map.Add(item.Copy());
			}
			return map;
		}

		/// <summary>
		/// Returns a Copy of this instance with Dynamic and Lookup fields removed
		/// </summary>
		/// <returns></returns>
		public DataSchema ToNonLookupDynamicMap()
		{
			var map = new DataSchema
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};

			foreach (var item in GetNonDynamicColumns())
			{
				if (!item.Lookup)
				{
					map.Map.Add(item.Copy());
				}
			}
			return map;
		}

		/// <summary>
		/// Returns a subset of this instance containing ONLY valid columns for Side A
		/// (Those with a ValidsColumnNameA set)
		/// </summary>
		/// <returns></returns>
		public DataSchema ToValidAMap()
		{
			var map = new DataSchema
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};

			foreach (var item in Map)
			{
				if (item.ColumnNameA != null)
				{
					map.Map.Add(item.Copy());
				}
			}
			return map;
		}

		/// <summary>
		/// Returns a subset of this instance containing ONLY valid columns for Side B
		/// (Those with a ValidsColumnNameB set)
		/// </summary>
		/// <returns></returns>
		public DataSchema ToValidBMap()
		{
			var map = new DataSchema
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};

			foreach (var item in Map)
			{
				if (item.ColumnNameB != null)
				{
					map.Map.Add(item.Copy());
				}
			}
			return map;
		}

		/// <summary>
		/// Returns the a Copy of this Data Schema with Columns A and B Swapped
		/// </summary>
		/// <returns></returns>
		public DataSchema ToSwappedMap()
		{
			var newSchema = new DataSchema
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};

			foreach (var source in Map)
			{
				newSchema.Map.Add(new DataSchemaItem
				{
					ColumnName = source.ColumnName,
					ColumnNameA = source.ColumnNameB,
					ColumnNameB = source.ColumnNameA,
					ColumnDisplayNameA = source.ColumnDisplayNameB,
					ColumnDisplayNameB = source.ColumnDisplayNameA,
					DataType = source.DataType,
					Unique = source.Unique,
					Ignore = source.Ignore,
					Length = source.Length,
					ReadOnly = source.ReadOnly,
					AllowNull = source.AllowNull,
					Dynamic = source.Dynamic,
					Lookup = source.Lookup,
					LookupName = source.LookupName,
					LookupColumnName = source.LookupColumnName,
					Mode = source.Mode,
					TriggerUpdate = source.TriggerUpdate
				});
			}
			return newSchema;
		}

		/// <summary>
		/// Returns this Data Schema cross applied with another
		/// copies the valid columns from this map to the current side
		/// returning a new map with valid columns.
		/// </summary>
		/// <param name="schema"></param>
		/// <returns></returns>
		public DataSchema ToAutoMap(DataSchema schema)
		{
			var newSchema = new DataSchema
			{
				EmptyStringAndNullAreEqual = EmptyStringAndNullAreEqual,
				DuplicateKeyMode = DuplicateKeyMode,
				IgnoreCase = IgnoreCase
			};

			foreach (var mapItem in Map)
			{
				// Matching ignores case, regardless of this schema's IgnoreCase setting.
				if (schema.Map.Find(p => p.ColumnName.Equals(mapItem.ColumnName, StringComparison.OrdinalIgnoreCase)) != null)
				{
					// Items are added by reference rather than copied, so the new schema shares
					// its items with this one.
					newSchema.Map.Add(mapItem);
				}
			}

			return newSchema;
		}

		/// <summary>
		///  Return a Copy of this Data Schema as
		///  DataSchemaColumnMapping
		/// </summary>
		/// <param name="mapping"></param>
		/// <returns></returns>
		public List<DataSchemaMapColumnInfo> ToColumnMappingInfo(DataSchemaMapping mapping)
		{
			var mapColumnInfoList = new List<DataSchemaMapColumnInfo>(Map.Count);
			foreach (var item in this.GetIncludedColumns())
			{
				// Columns without a destination name on the mapping's side are skipped.
				var columnName = mapping.MapColumnToDestination(item);
				if (!String.IsNullOrEmpty(columnName))
				{
					mapColumnInfoList.Add(
						new DataSchemaMapColumnInfo
						{
							SourceColumnName = columnName,
							TableColumnName = item.ColumnName,
							DataType = item.DataType
						});
				}
			}
			
			return mapColumnInfoList;
		}


		/// <summary>
		///  Creates a Cross applied map with source schema, Datatypes and
		///  Max Lengths are copied from the currentMap onto the source schema
		/// </summary>
		/// <param name="source"></param>
		/// <param name="currentMap"></param>
		/// <returns></returns>
		public static DataSchema CrossApplyDataTypes(DataSchema source, DataSchema currentMap)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			if (currentMap == null)
				throw new ArgumentNullException(nameof(currentMap));

			// This throws when source holds two columns with the same name, since ToDictionary
			// does not allow duplicate keys.
			var columnDictionary = source.Map.ToDictionary(k => k.ColumnName);

			// Copy the Meta data
			foreach (var mapItem in currentMap.Map)
			{
				if (columnDictionary.TryGetValue(mapItem.ColumnName, out var item))
				{
					// The items in source are changed in place, so the source schema itself gets
					// the new types.
					item.DataType = mapItem.DataType;
					item.AllowNull = mapItem.AllowNull;
					item.Length = mapItem.Length;
				}
			}

			// The result keeps the comparison and duplicate key settings of source.
			return new DataSchema
			{
				EmptyStringAndNullAreEqual = source.EmptyStringAndNullAreEqual,
				DuplicateKeyMode = source.DuplicateKeyMode,
				IgnoreCase = source.IgnoreCase,
				Map = columnDictionary.Values.ToList()
			};
		}
	}
}
