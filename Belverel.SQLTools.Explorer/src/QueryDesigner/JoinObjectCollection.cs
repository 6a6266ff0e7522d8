/*
 * Typed list of JoinObject built on CollectionBase. Remove(Table) drops every join that names the
 * given table on either side.
 */
using DotNetMagic.Common;
using DotNetMagic.Controls;

namespace Belverel.SQLTools.QueryDesigner
{
	public class JoinObjectCollection: System.Collections.CollectionBase
	{
		public JoinObject this[int index]
		{
			get
			{
				return (JoinObject)List[index];
			}
		}

		public JoinObjectCollection()
		{
		}

		public void Add(JoinObject t)
		{
			List.Add(t);
		}

		public void Add(string srcTable, string dstTable, string joinType, string columnSource, string colummDst)
		{
			this.Add(new JoinObject(srcTable, dstTable, joinType, columnSource, colummDst));
		}
		
		public void Remove(JoinObject t)
		{
			List.Remove(t);
		}

		/// <summary>
		/// Restarts the foreach after each removal, because changing the list while enumerating it
		/// throws. The loop ends after a full pass that removes nothing.
		/// </summary>
		public void Remove(Table t)
		{
			bool check = false;
			do
			{
				check = false;
				foreach (JoinObject j in List)
				{
					if (j.TableDst == t.TableName || j.TableSrc == t.TableName)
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
