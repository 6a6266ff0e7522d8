/*
 * Describes one column in a query: database, owner, table and column names, plus an output flag,
 * alias, criteria, sort type and three Or strings. Table builds one with database, table and
 * column as its drag payload. The DataRow constructor fills every field except Database and Owner.
 * ToString(int) renders the bracketed table.column form.
 */
using System;
using System.Data;

namespace Belverel.SQLTools.QueryDesigner
{
	public class TableObject
	{
		string _database;
		string _owner;
		string _table;
		string _column;
		string _alias;
		string _criteria;
		string _sortType;
		/// <summary>
		/// Defaults to false unless it is set or read from a row.
		/// </summary>
		bool _output;

		string _or1;
		string _or2;
		string _or3;

		public string Database
		{
			get
			{
				return _database;
			}
			set
			{
				_database = value;
			}
		}
		public string Owner
		{
			get
			{
				return _owner;
			}
			set
			{
				_owner = value;
			}
		}

		public string Table
		{
			get
			{
				return _table;
			}
			set
			{
				_table = value;
			}
		}

		public string Column
		{
			get
			{
				return _column;
			}
			set
			{
				_column = value;
			}
		}

		public bool Output
		{
			get
			{
				return _output;
			}
			set
			{
				_output = value;
			}
		}

		public string Alias
		{
			get
			{
				return _alias;
			}
			set
			{
				_alias = value;
			}
		}
		
		public string Criteria
		{
			get
			{
				return _criteria;
			}
			set
			{
				_criteria = value;
			}
		}

		public string SortType
		{
			get
			{
				return _sortType;
			}
			set
			{
				_sortType = value;
			}
		}
		
		public string Or1
		{
			get
			{
				return _or1;
			}
			set
			{
				_or1 = value;
			}
		}

		public string Or2
		{
			get
			{
				return _or2;
			}
			set
			{
				_or2 = value;
			}
		}

		public string Or3
		{
			get
			{
				return _or3;
			}
			set
			{
				_or3 = value;
			}
		}

		public TableObject()
		{
		}

		public TableObject(string database, string table)
		{
			this.Database = database;
			this.Table = table;
		}

		public TableObject(string database, string table, string column)
		{
			this.Database = database;
			this.Table = table;
			this.Column = column;
		}
		/// <summary>
		/// Reads the cells "Table", "Column", "Output", "Alias", "Criteria", "SortType", "Or1",
		/// "Or2" and "Or3". Each is copied only when it is not DBNull. Output goes through
		/// Convert.ToBoolean, and the others are cast to string.
		/// </summary>
		public TableObject(DataRow record)
		{
			if (record["Table"] != DBNull.Value)
				this.Table = ((string)record["Table"]);
			if (record["Column"] != DBNull.Value)
				this.Column =((string)record["Column"]);
			if (record["Output"] != DBNull.Value)
				this.Output = Convert.ToBoolean(record["Output"]);
			if (record["Alias"] != DBNull.Value)
				this.Alias = ((string)record["Alias"]);
			if (record["Criteria"] != DBNull.Value)
				this.Criteria = ((string)record["Criteria"]);
			if (record["SortType"] != DBNull.Value)
				this.SortType = ((string)record["SortType"]);
			if (record["Or1"] != DBNull.Value)
				this.Or1 = ((string)record["Or1"]);
			if (record["Or2"] != DBNull.Value)
				this.Or2 = ((string)record["Or2"]);
			if (record["Or3"] != DBNull.Value)
				this.Or3 = ((string)record["Or3"]);
		}

		/// <summary>
		/// The count argument is not used. Table "Orders" and column "Id" give "[Orders].[Id]".
		/// </summary>
		public string ToString(int count)
		{
			return string.Format("[{0}].[{1}]",this.Table, this.Column);
		}
	}
}
