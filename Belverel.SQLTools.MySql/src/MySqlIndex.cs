/*
 * Builds MySQL DDL text for an index or key constraint on a table. The constructor that takes a
 * table records the owning table in _Table, and that field decides whether the script methods
 * write anything. ScriptCreate writes CREATE [UNIQUE] INDEX when KeyType is Index, and otherwise
 * writes ALTER TABLE ADD CONSTRAINT. ScriptDrop writes ALTER TABLE DROP INDEX. Both pass their
 * text through AppendGo.
 */
using System;
using System.Text;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MySql
{
	public class MySqlIndex : SqlIndex
	{
		/// <summary>
		/// Only the table constructor sets this. While it is null, both script methods pass an
		/// empty string to AppendGo.
		/// </summary>
		protected SqlOwnerObject _Table;

		public MySqlIndex(SqlDatabase database, SqlObjectCollection columns) : base(database, columns) { }
		public MySqlIndex(SqlTable table, SqlObjectCollection columns, string name, string description, string keys)
			: base(table, columns, name, description, keys) 
		{
			// Parse runs before _Table is assigned, so an override sees _Table as null.
			Parse(columns, description, keys);
			this._Table = new SqlOwnerObject(table.Database, table.Id, table.Owner, table.Name);
		}

		protected virtual void Parse(SqlObjectCollection columns, string description, string keys)
		{
		}

		public override string ScriptCreate()
		{
			StringBuilder sb = new StringBuilder();

			if (this._Table != null)
			{
				if(KeyType == SqlKeyType.Index) 
				{
					sb.Append("CREATE ");
					
					if (Unique)
					{
						sb.Append("UNIQUE ");
					}

					sb.AppendFormat("INDEX `{0}` ON `{1}` ", Name, _Table.Name);
					sb.Append("(");
					
					// The flag stays false until one column is written, so the comma goes only
					// before later columns: A and B give "`A`, `B`".
					bool first= false;
					foreach(SqlKeyColumn column in this.KeyColumns) 
					{
						if(first) 
						{
							sb.Append(", ");
						}
						sb.AppendFormat("`{0}`", column.Name);

						// Any sort value other than Asending writes DESC, so a descending B gives
						// "`A`, `B` DESC".
						if(column.Sort != SqlKeyColumn.SortOrder.Asending) 
						{
							sb.Append(" DESC");
						}
						first = true;
					}
					sb.Append(") ");
				}
				else 
				{
					sb.AppendFormat("ALTER TABLE `{0}` ", _Table.Name);

					sb.AppendFormat("ADD CONSTRAINT `{0}` ", Name);
					
					// PrimaryKey is checked before Unique, so a key with both flags set gets only
					// PRIMARY KEY. With neither flag set, no type word comes before the column
					// list.
					if (PrimaryKey)
					{
						sb.Append("PRIMARY KEY ");
					}
					else if (Unique)
					{
						sb.Append("UNIQUE ");
					}
                
					sb.Append("(");
					
					bool first= false;
					foreach(SqlKeyColumn column in this.KeyColumns) 
					{
						if(first) 
						{
							sb.Append(", ");
						}
						sb.AppendFormat("`{0}`", column.Name);

						if(column.Sort != SqlKeyColumn.SortOrder.Asending) 
						{
							sb.Append(" DESC");
						}
						first = true;
					}
					sb.Append(") ");
				}
			}
			
			return AppendGo(sb.ToString());
		}

		public override string ScriptDrop()
		{
			StringBuilder sb = new StringBuilder();

			if (this._Table != null)
			{
				// The same DROP INDEX form is written whatever the KeyType.
				sb.AppendFormat("ALTER TABLE `{0}` DROP INDEX `{1}`", _Table.Name, Name);
			}
        
			return AppendGo(sb.ToString());
		}

	}
}
