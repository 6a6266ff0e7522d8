/*
 * Represents one join between a source table and column and a destination table and column, with a
 * join type string and two points that callers set. It is built either from explicit strings or
 * from a DataRow. The two IsSameJoinTables overloads compare table names against this join's
 * source and destination.
 */
using System;
using System.Data;
using System.Drawing;
using DotNetMagic.Common;
using DotNetMagic.Controls;

namespace Belverel.SQLTools.QueryDesigner
{
	public class JoinObject
	{
		/// <summary>
		/// Only read and written through StartPoint and EndPoint; nothing in this class computes
		/// them.
		/// </summary>
		Point _startP;
		Point _endP;
		string _tableSrc;
		string _columnSrc;
		string _tableDst;
		string _columnDst;
		string _joinType;
		
		public string TableSrc
		{
			get
			{
				return _tableSrc;
			}
			set
			{
				_tableSrc = value;
			}
		}

		public string ColumnSrc
		{
			get
			{
				return _columnSrc;
			}
			set
			{
				_columnSrc = value;
			}
		}

		public string JoinType
		{
			get
			{
				return _joinType;
			}
			set
			{
				_joinType = value;
			}
		}

		public string TableDst
		{
			get
			{
				return _tableDst;
			}
			set
			{
				_tableDst = value;
			}
		}

		public string ColumnDst
		{
			set
			{
				_columnDst = value;
			}
			get
			{
				return _columnDst;
			}
		}

		public Point StartPoint
		{
			get
			{
				return _startP;
			}
			set
			{
				_startP = value;
			}
		}

		public Point EndPoint
		{
			get
			{
				return _endP;
			}
			set
			{
				_endP = value;
			}
		}

		public JoinObject()
		{
		}

		public JoinObject(string srcTable, string dstTable, string joinType, string columnSource, string colummDst)
		{
			this.TableSrc = srcTable;
			this.ColumnSrc = columnSource;
			this.TableDst = dstTable;
			this.ColumnDst =  colummDst;
			this.JoinType = joinType;
		}

		/// <summary>
		/// Each field is copied only when its cell is not DBNull; otherwise it stays null. A
		/// non-DBNull cell that is not a string makes the cast throw.
		/// </summary>
		public JoinObject(DataRow record)
		{
            
			if (record["Source Table"] != DBNull.Value)
				this.TableSrc = ((string)record["Source Table"]);

			if (record["Source Column"] != DBNull.Value)
				this.ColumnSrc =((string)record["Source Column"]);

			if (record["Dest Table"] != DBNull.Value)
				this.TableDst = ((string)record["Dest Table"]);
            
			if (record["Dest Column"] != DBNull.Value)
				this.ColumnDst = ((string)record["Dest Column"]);

			if (record["Join Type"] != DBNull.Value)
				this.JoinType = ((string)record["Join Type"]);
		}

		/// <summary>
		/// Returns true when the other join's source equals this source, or its destination equals
		/// this source, or both its ends equal this destination. Example: with this join as
		/// Orders→Customers, Orders→Items matches by source and Items→Orders matches by
		/// destination-to-source. A null join gives false.
		/// </summary>
		public bool IsSameJoinTables (JoinObject j)
		{
			if (j != null)
			{
				if (j.TableSrc == this.TableSrc || (j.TableSrc == this.TableDst && j.TableDst == this.TableDst) || j.TableDst == this.TableSrc)
					return true; 
			}
			return false;
		}

		/// <summary>
		/// Runs the same test as the other overload, with t1.Table in the role of the other join's
		/// source and t2.Table in the role of its destination. Either argument being null gives
		/// false.
		/// </summary>
		public bool IsSameJoinTables (TableObject t1, TableObject t2)
		{
            
			if (t1 != null && t2 != null)
			{
				if (t1.Table == this.TableSrc || (t1.Table == this.TableDst && t2.Table == this.TableDst)|| t2.Table == this.TableSrc)
					return true; 
			}
			return false;
		}
	}
}
