/*
 * Typed list of TableObject built on CollectionBase, with removal by table and column names or by
 * a whole Table control.
 */
using DotNetMagic.Common;
using DotNetMagic.Controls;

namespace Belverel.SQLTools.QueryDesigner
{
	public class TableObjectCollection : System.Collections.CollectionBase
	{
		public TableObject this[int index]
		{
			get
			{
				return (TableObject)List[index];
			}
		}

		public TableObjectCollection()
		{
		}

		public void Add(TableObject t)
		{
			List.Add(t);
		}

		public void Add(string table, string column)
		{
			// The database is left null; only table and column are stored.
			this.Add(new TableObject(null, table, column));
		}

		public void Remove(TableObject t)
		{
			List.Remove(t);
		}
		
		/// <summary>
		/// Removes only the first entry matching both names, and returns at once so the enumeration
		/// does not go on after the list changed.
		/// </summary>
		public void Remove(string table, string column)
		{
			foreach (TableObject t in List)
			{
				if (t.Table == table && t.Column == column)
				{
					this.Remove(t);
					return;
				}
			}
		}

		public void Remove(Table t)
		{
			// Restarts enumeration after each removal, so every entry whose table matches is
			// removed without changing the list during a foreach.
			bool check = false;
			do
			{
				check = false;
				foreach (TableObject j in List)
				{
					if (j.Table == t.TableName)
					{
						this.Remove(j);
						check = true;
						break;
					}
				}
			}while (check);
		}
	}
}
