/*
 * Runs a drag-and-drop query designer surface. Table controls dropped onto it are registered in
 * DatabaseObjects, and their column and join events fill ColumnTable and JoinObjects. Those three
 * collections are the only input for the SQL text, which is rebuilt from scratch each time SQLText
 * is read. Changes go through WriteSQL, which repaints the join lines and raises OnSQLChanged.
 * GetSQL quotes names with brackets, or switches to the backtick form in GetSQLMySql when
 * OnSqlServer returns a MySqlServer. OnPaint draws the join lines, and the end points stored there
 * are what the right-click menu and tooltips hit-test against.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Belverel.SQLTools.Controls;
using Belverel.SQLTools.MySql;
using Crownwood.DotNetMagic.Menus;
using System.Drawing.Drawing2D;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.QueryDesigner {
	public class Canvas : Panel {
#region Layout Fields
		/// <summary>
		/// One entry per table control on the canvas, holding its database and name; the SQL FROM
		/// list and the drag-over checks both read it.
		/// </summary>
		TableObjectCollection _databaseObjectCollection;
		/// <summary>
		/// Joins between table columns, kept in creation order; the first entry decides which table
		/// follows FROM.
		/// </summary>
		JoinObjectCollection _joinObjectCollection;
		/// <summary>
		/// One row per selected column, with the shape built by GetColumnDataTable; created lazily
		/// through the ColumnTable property.
		/// </summary>
		DataTable _columnTable;
		Label label1;

		Pen grayPen;
		Pen blackPen;
		ToolTip Tip;
		/// <summary>
		/// Last tooltip text applied, so that mouse moves over the same join do not reset the
		/// tooltip each time.
		/// </summary>
		String TipLast;
		System.ComponentModel.Container components;
		#endregion

		#region Public Events

		public event EventHandler OnSQLChanged;
		public event EventHandler OnCanvasObjectsChanged;
		public event EventHandler OnColumnsChanged;
		public event EventHandler OnExecute;
		/// <summary>
		/// Lets the host build the Table control for a dropped tree node; the canvas only positions
		/// and adds whatever is returned.
		/// </summary>
		public delegate Table DropTableEventHandler( NodeInfo nInfo );
		public event DropTableEventHandler OnDropTable;
		/// <summary>
		/// Asked for the current server while SQL is generated; only the MySqlServer case changes
		/// the output.
		/// </summary>
		public event ServerEventHandler OnSqlServer;

		#endregion

		#region Public Properties
		/// <summary>
		/// Created on first access, so callers never see null.
		/// </summary>
		public TableObjectCollection DatabaseObjects {
			get {
				if( _databaseObjectCollection == null ) {
					_databaseObjectCollection = new TableObjectCollection();
				}
				return _databaseObjectCollection;
			}
		}
		public JoinObjectCollection JoinObjects {
			get {
				if( _joinObjectCollection == null ) {
					_joinObjectCollection = new JoinObjectCollection();
				}
				return _joinObjectCollection;
			}
		}
		/// <summary>
		/// The handlers hooked here route every row add, edit or delete in the grid to WriteSQL, so
		/// any edit to the column grid refreshes the SQL and the join drawing.
		/// </summary>
		public DataTable ColumnTable {
			get {
				if( _columnTable == null ) {
					_columnTable = GetColumnDataTable();
					_columnTable.RowChanged += new DataRowChangeEventHandler( _columnTable_RowChanged );
					_columnTable.RowDeleted += new DataRowChangeEventHandler( _columnTable_RowChanged );
					_columnTable.ColumnChanged += new DataColumnChangeEventHandler( _columnTable_ColumnChanged );
				}
				return _columnTable;
			}
		}
		/// <summary>
		/// Not cached: each read runs the full generator against the current tables, columns and
		/// joins.
		/// </summary>
		public string SQLText {
			get {
				return GetSQL();
			}
		}
		#endregion

		#region Design Canvas Methods
		public Canvas() {
			InitializeComponent();

			blackPen = new Pen( Color.Black, 2f );
			grayPen = new Pen( Color.Gray, 2f );

			Resize += new EventHandler( Canvas_Resize );
			DragOver += new DragEventHandler( Canvas_DragOver );
			DragDrop += new DragEventHandler( Canvas_DragDrop );
			MouseDown += new MouseEventHandler( Canvas_MouseDown );
			MouseMove += new MouseEventHandler( Canvas_MouseMove );

			// Double buffering cuts flicker when join lines are redrawn on every table move or
			// resize.
			SetStyle( ControlStyles.DoubleBuffer, true );
			SetStyle( ControlStyles.ContainerControl, true );

			// ShowAlways lets join tooltips appear even when the parent form is not active.
			Tip = new ToolTip();
			Tip.AutomaticDelay = 500;
			Tip.ReshowDelay = 0;
			Tip.ShowAlways = true;
			Tip.Active = true;
		}

		/// <summary>
		/// Join lines are painted on the canvas surface itself, so they sit behind the child Table
		/// controls.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e ) {
			//Draw the Border at the bottom..
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

			// A 2-pixel gray rule along the bottom edge; with a 2-pixel pen it is drawn at Height
			// - 2 so it stays inside the client area.
			e.Graphics.DrawLine( grayPen, new Point( 0, this.Height - 2 ), new Point( this.Width, this.Height - 2 ) );
			// Each table is asked to repaint so that it is drawn again over the fresh canvas
			// paint.
			foreach( Control c in this.Controls ) {
				if( c is Table ) {
					c.Invalidate();
				}
			}

			foreach( JoinObject j in JoinObjects ) {
				DrawJoin( e.Graphics, j );
			}

			base.OnPaint( e );
		}

		/// <summary>
		/// Clears to WhiteSmoke whatever BackColor is set to.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs pevent ) {
			pevent.Graphics.Clear( Color.WhiteSmoke );
		}

		/// <summary>
		/// Draws one join as a straight line between the two joined column rows. It also stores the
		/// end points on the join for hit testing. If either table is not found among the child
		/// controls, nothing is drawn and the join keeps its previous points.
		/// </summary>
		protected virtual void DrawJoin( Graphics g, JoinObject j ) {
			Table TableSrc = null;
			Table TableDst = null;
			Point pSrc = new Point( 0, 0 );
			Point pDst = new Point( 0, 0 );
			Size sSrc = new Size( 0, 0 );
			Size sDst = new Size( 0, 0 );

			// Tables are matched by TableName. When a join's source and destination share a name,
			// one control fills both ends.
			foreach( Control c in this.Controls ) {
				if( c is Table ) {
					if( ( (Table)c ).TableName == j.TableSrc ) {
						pSrc = c.Location;
						sSrc = c.Size;
						TableSrc = (Table)c;
					}
					if( ( (Table)c ).TableName == j.TableDst ) {
						pDst = c.Location;
						sDst = c.Size;
						TableDst = (Table)c;
					}
				}
			}


			// The pen is cloned so that the arrow caps set below do not change the shared
			// blackPen.
			if( TableSrc != null && TableDst != null ) {
				using( Pen p = (Pen)blackPen.Clone() ) {
					p.EndCap = LineCap.Custom;

					// LEFT JOIN puts the arrow at the destination end and RIGHT JOIN at the source
					// end. INNER JOIN gets no custom cap.
					if( j.JoinType == "LEFT JOIN" ) {
						p.CustomEndCap = new AdjustableArrowCap( 5, 5, true );
					}
					else if( j.JoinType == "RIGHT JOIN" ) {
						p.CustomStartCap = new AdjustableArrowCap( 5, 5, true );


					}

					// Picks which table edges the line joins. If the source lies left of the
					// destination, the line runs from the source's right edge to the destination's
					// left edge; otherwise the edges are swapped.
					if( TableSrc.Location.X < TableDst.Location.X ) {

						Rectangle mSrc = TableSrc.GetItemRect( j.ColumnSrc );
						Rectangle mDst = TableDst.GetItemRect( j.ColumnDst );

						// The table width plus 1 moves the point just past the right edge, and +
						// 10 puts it near the vertical middle of the item row.
						pSrc.X = mSrc.X + sSrc.Width + 1;
						pSrc.Y = mSrc.Y + 10;

						pDst.Y = mDst.Y + 10;
						pDst.X = mDst.X - 3;

						g.DrawLine( p, pSrc, pDst );

						// Saved so that CheckJoinMousePosition can test the mouse against the line
						// as last drawn.
						j.StartPoint = pSrc;
						j.EndPoint = pDst;


					}
					else {

						Rectangle mSrc = TableSrc.GetItemRect( j.ColumnSrc );
						Rectangle mDst = TableDst.GetItemRect( j.ColumnDst );

						// Mirror case: the source table is to the right, so the line leaves its
						// left edge (3 pixels outside) and reaches the destination's right edge.
						pSrc.X = mSrc.X - 3;
						pSrc.Y = mSrc.Y + 10;

						pDst.Y = mDst.Y + 10;
						pDst.X = mDst.X + sDst.Width + 1;

						g.DrawLine( p, pSrc, pDst );

						j.StartPoint = pSrc;
						j.EndPoint = pDst;

					}
				}
			}
		}

		/// <summary>
		/// Only the pens and designer components are disposed here; the tooltip is not part of
		/// components.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				grayPen.Dispose();
				blackPen.Dispose();

				if( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
#endregion

#region Column Dragging Events

		/// <summary>
		/// Raised by a Table when a column is ticked. The row values follow GetColumnDataTable's
		/// column order: name, empty alias, table, output on, and no sort or criteria.
		/// </summary>
		private void ColumnAdded( string sender, string columnName ) {
			ColumnTable.Rows.Add( new object[] { columnName, string.Empty, sender, true, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value } );
			
			// Adding the row has already raised RowChanged, and so WriteSQL. The call below raises
			// OnSQLChanged again after OnColumnsChanged has run.
			if( OnColumnsChanged != null )
				OnColumnsChanged( this, EventArgs.Empty );
			
			WriteSQL();
		}

		/// <summary>
		/// Removes every row for this table and column, not only the first.
		/// </summary>
		private void ColumnRemoved( string sender, string columnName ) {
			bool found = true;
			// The scan restarts after each removal because changing Rows during a foreach breaks
			// the enumeration.
			do {
				found = false;
				foreach( DataRow c in ColumnTable.Rows ) {
					TableObject tObject = new TableObject( c );
					if( tObject.Table == sender && tObject.Column == columnName ) {
						ColumnTable.Rows.Remove( c );
						found = true;
						break;
					}
				}
			} while( found );

			if( OnColumnsChanged != null )
				OnColumnsChanged( this, EventArgs.Empty );

			WriteSQL();
		}

#endregion

#region Join Draggin Events
		/// <summary>
		/// New joins always start as INNER JOIN and go to the end of JoinObjects. They only change
		/// FROM when the collection was empty.
		/// </summary>
		private void JoinAdded( string src, string dst, string cSrc, string cDst ) {
			JoinObjects.Add( new JoinObject( src, dst, "INNER JOIN", cSrc, cDst ) );
			WriteSQL();
		}
		#endregion

		/// <summary>
		/// Each Table added, whether dropped by Canvas_DragDrop or added in code, is registered and
		/// wired here. The help label is not a Table and is ignored.
		/// </summary>
		protected override void OnControlAdded( ControlEventArgs e ) {
			if( e.Control is Table ) {
				DatabaseObjects.Add( new TableObject( ( (Table)e.Control ).Database, ( (Table)e.Control ).TableName ) );
				( (Table)e.Control ).OnClose += new EventHandler( TableClosed );
				( (Table)e.Control ).OnTableMoved += new EventHandler( TableMoved );
				( (Table)e.Control ).OnColumnAdded += new Table.ColumnChanged( ColumnAdded );
				( (Table)e.Control ).OnColumnRemoved += new Table.ColumnChanged( ColumnRemoved );
				( (Table)e.Control ).OnJoinAdded += new Table.JoinChanged( JoinAdded );
				
				if( OnCanvasObjectsChanged != null ) {
					OnCanvasObjectsChanged( this, new EventArgs() );
				}
			}
			base.OnControlAdded( e );
		}

		/// <summary>
		/// Only the event wiring is undone here. TableClosed removes the DatabaseObjects entry and
		/// column rows before removing the control.
		/// </summary>
		protected override void OnControlRemoved( ControlEventArgs e ) {
			if( e.Control is Table ) {
				( (Table)e.Control ).OnClose -= new EventHandler( TableClosed );
				( (Table)e.Control ).OnTableMoved -= new EventHandler( TableMoved );
				( (Table)e.Control ).OnColumnAdded -= new Table.ColumnChanged( ColumnAdded );
				( (Table)e.Control ).OnColumnRemoved -= new Table.ColumnChanged( ColumnRemoved );

				if( OnCanvasObjectsChanged != null ) {
					OnCanvasObjectsChanged( this, new EventArgs() );
				}
			}

			base.OnControlRemoved( e );
		}

		/// <summary>
		/// Repaints so join lines and arrows match the current joins, then tells listeners to
		/// re-read SQLText.
		/// </summary>
		protected virtual void WriteSQL() {
			this.Invalidate();
			if( OnSQLChanged != null ) {
				OnSQLChanged( this, new EventArgs() );
			}
		}

		#region Get SQL
		/// <summary>
		/// Builds the bracket-quoted statement in four passes: the select list, FROM with joins,
		/// WHERE from the criteria columns, and ORDER BY. The flags are shared across passes and
		/// reset where each pass begins.
		/// </summary>
		protected virtual string GetSQL() {
			bool criteriaMarker = false;
			bool previous = false;
			bool previousCriteria = false;

			// Invoking the event returns the value from the last handler; only a MySqlServer
			// result switches to backtick quoting.
			if ( OnSqlServer != null && OnSqlServer(this) is MySqlServer )
			{
			  return GetSQLMySql();
			}

			StringBuilder SQL = new StringBuilder();
			SQL.Append( "SELECT \r\n" );
			bool firstComma = false;

			// With no column rows, each table contributes [Table].*. Two tables A and B give
			// "[A].*,\r\n\t\t[B].*".
			if( ColumnTable.Rows.Count == 0 ) {
				foreach( TableObject table in DatabaseObjects ) {
					if( firstComma )
						SQL.Append( ",\r\n" );
					SQL.AppendFormat( "\t\t[{0}].*", table.Table );
					firstComma = true;
				}
			}

			// Detached rows are skipped. A row with Output off is left out of the list but can
			// still add WHERE and ORDER BY terms below.
			foreach( DataRow row in ColumnTable.Rows ) {
				if( row.RowState != DataRowState.Detached ) {
					TableObject tObject = new TableObject( row );
					if( tObject.Output ) {
						if( firstComma )
							SQL.Append( ",\r\n" );
						SQL.Append( "\t\t" );
						// The table prefix is only added when more than one table is on the
						// canvas, so single-table queries read "[Col]".
						if( DatabaseObjects.Count > 1 )
							SQL.AppendFormat( "[{0}].", tObject.Table );
						SQL.AppendFormat( "[{0}]", tObject.Column );
						if( tObject.Alias != null && tObject.Alias.Length > 0 )
							SQL.AppendFormat( " AS [{0}]", tObject.Alias );
						firstComma = true;
					}
				}
			}

			SQL.Append( "\r\nFROM " );

			if( DatabaseObjects.Count > 0 ) {
				if( JoinObjects.Count > 0 ) {
					// GetOtherItem(src, dst, dst) yields the first join's source table, or dst
					// when both names match ignoring case. The join loop below skips this same
					// table.
					JoinObject j = JoinObjects[0];
					SQL.AppendFormat( "[{0}]", GetOtherItem( j.TableSrc, j.TableDst, j.TableDst ) );
				}
				else {
					firstComma = false;
					foreach( TableObject table in DatabaseObjects ) {
						if( firstComma )
							SQL.Append( ", " );
						SQL.AppendFormat( "[{0}]", table.Table );
						firstComma = true;
					}
				}
			}

			// The first join's source table was already written after FROM. Each other table gets
			// one JOIN clause, built from the first join that touches it. "others" records the
			// table on the far side of that clause. Further joins between the same pair of tables
			// are appended as extra " AND" conditions instead of new clauses. Joins are taken from
			// a copy and removed once used, so each join is emitted at most once, and JoinObjects
			// itself is left untouched. Tables that no join touches follow, comma-separated.
			if( DatabaseObjects.Count > 0 && JoinObjects.Count > 0 ) {

				JoinObjectCollection workingJoin = new JoinObjectCollection();
				foreach( JoinObject j in JoinObjects ) {
					workingJoin.Add( j );
				}

				// Example with tables A, B, C and joins A-B then B-C. FROM is A, and A is skipped.
				// For B, "INNER JOIN [B] ON [A].. = [B].." is written and others becomes A. B-C
				// does not involve A, so it stays. For C, "INNER JOIN [C] ON [B].. = [C].." is
				// written.
				foreach( TableObject t in DatabaseObjects ) {
					if( t.Table != GetOtherItem( JoinObjects[0].TableSrc, JoinObjects[0].TableDst, JoinObjects[0].TableDst ) ) {

						bool found = false;
						string others = string.Empty;
						previous = false;
						do {
							found = false;
							for( int i = 0; i < workingJoin.Count; i++ ) {
								if( t.Table == workingJoin[i].TableSrc || t.Table == workingJoin[i].TableDst ) {
									// An empty others means no clause has been opened yet for this
									// table. After that, only joins reaching the same partner
									// table are merged in.
									if( others == workingJoin[i].TableSrc || others == workingJoin[i].TableDst || others == string.Empty ) {
										if( previous ) {
											SQL.AppendFormat( " AND [{0}].[{1}] = [{2}].[{3}]", workingJoin[i].TableSrc, workingJoin[i].ColumnSrc, workingJoin[i].TableDst, workingJoin[i].ColumnDst );
										}
										else {
											SQL.AppendFormat( "\r\n{0} [{1}] ON [{2}].[{3}] = [{4}].[{5}]", workingJoin[i].JoinType, t.Table, workingJoin[i].TableSrc, workingJoin[i].ColumnSrc, workingJoin[i].TableDst, workingJoin[i].ColumnDst );
											others = GetOtherItem( workingJoin[i].TableSrc, workingJoin[i].TableDst, t.Table );
										}

										workingJoin.Remove( workingJoin[i] );
										found = true;
										previous = true;
										break;
									}
								}
							}
						} while( found );
					}
				}

				// Unjoined tables are appended as ", [T]" after the JOIN clauses, which SQL treats
				// as a cross join with the joined result.
				AppendUnjoinedTables( SQL, ", [{0}]" );
			}


			// Within one row, Criteria, Or1, Or2 and Or3 are each wrapped in parentheses and
			// joined with " OR ". A row's first condition (Criteria or Or1) starts with " AND" after
			// an earlier condition, so rows are ANDed together. previousCriteria is reset for each
			// row so that OR never carries across rows.
			SQL.Append( "\r\n" );
			// Example: row a has Criteria "= 1"; row b has Criteria "> 2" and Or1 "< 0". The
			// result is "WHERE   ([T].[a] = 1) AND\r\n\t\t([T].[b] > 2) OR ([T].[b] < 0)".
			previous = false;
			previousCriteria = false;
			foreach( DataRow row in ColumnTable.Rows ) {
				if( row.RowState != DataRowState.Detached ) {
					TableObject tObject = new TableObject( row );
					previousCriteria = false;

					if( tObject.Criteria != null && tObject.Criteria.Length > 0 ) {
						if( !criteriaMarker )
							SQL.Append( "WHERE   " );

						if( previous )
							SQL.Append( " AND\r\n" );

						if( previous )
							SQL.Append( "\t\t" );

						if( previousCriteria )
							SQL.Append( " OR " );

						SQL.AppendFormat( "([{0}].[{1}] {2})", tObject.Table, tObject.Column, tObject.Criteria );
						previous = true;
						previousCriteria = true;
						criteriaMarker = true;
					}

					// Or1 gets " AND" only when an earlier row wrote a condition and this row's
					// Criteria was empty. Otherwise it follows Criteria with " OR ".
					if( tObject.Or1 != null && tObject.Or1.Length > 0 ) {
						if( !criteriaMarker )
							SQL.Append( "WHERE   " );

						if( previous && !previousCriteria )
							SQL.Append( " AND\r\n\t\t" );

						if( previousCriteria )
							SQL.Append( " OR " );

						SQL.AppendFormat( "([{0}].[{1}] {2})", tObject.Table, tObject.Column, tObject.Or1 );
						previousCriteria = true;
						previous = true;
						criteriaMarker = true;
					}

					if( tObject.Or2 != null && tObject.Or2.Length > 0 ) {
						if( !criteriaMarker )
							SQL.Append( "WHERE   " );

						if( previousCriteria )
							SQL.Append( " OR " );

						SQL.AppendFormat( "([{0}].[{1}] {2})", tObject.Table, tObject.Column, tObject.Or2 );
						previousCriteria = true;
						previous = true;
						criteriaMarker = true;
					}

					if( tObject.Or3 != null && tObject.Or3.Length > 0 ) {
						if( !criteriaMarker )
							SQL.Append( "WHERE   " );

						if( previousCriteria )
							SQL.Append( " OR " );

						SQL.AppendFormat( "([{0}].[{1}] {2})", tObject.Table, tObject.Column, tObject.Or3 );
						previousCriteria = true;
						previous = true;
						criteriaMarker = true;
					}
				}
			}



			SQL.Append( "\r\n" );
			firstComma = false;
			foreach( DataRow row in ColumnTable.Rows ) {
				if( row.RowState != DataRowState.Detached ) {
					TableObject tObject = new TableObject( row );

					// Any non-empty SortType adds a sort key in row order, and the first key also
					// writes "ORDER BY ".
					if( tObject.SortType != null && tObject.SortType.Length > 0 ) {
						if( firstComma )
							SQL.Append( ", " );

						if( !firstComma )
							SQL.Append( "ORDER BY " );

						if( DatabaseObjects.Count > 1 )
							SQL.AppendFormat( "[{0}].", tObject.Table );

						SQL.AppendFormat( "[{0}]", tObject.Column );

						// Only "Descending", ignoring case, adds DESC; every other non-empty value
						// sorts ascending by default.
						if( String.Compare( tObject.SortType, "Descending", true ) == 0 )
							SQL.Append( " DESC" );

						firstComma = true;
					}
				}
			}

			return SQL.ToString();
		}

		/// <summary>
		/// Uses the same algorithm and output layout as GetSQL, with MySQL-style backticks instead
		/// of square brackets. A change to one builder usually needs the matching change in the
		/// other.
		/// </summary>
		protected virtual string GetSQLMySql()
		{
		  StringBuilder SQL = new StringBuilder();
		  bool criteriaMarker = false;
		  bool previous = false;
		  bool previousCriteria = false;

		  SQL.Append( "SELECT \r\n" );
		  bool firstComma = false;

		  // With no column rows, each table is selected with `Table`.*.
		  if( ColumnTable.Rows.Count == 0 ) {
				foreach( TableObject table in DatabaseObjects ) {
					if( firstComma )
						SQL.Append( ",\r\n" );
					SQL.AppendFormat( "\t\t`{0}`.*", table.Table );
					firstComma = true;
				}
			}

		  foreach( DataRow row in ColumnTable.Rows ) {
				if( row.RowState != DataRowState.Detached ) {
					TableObject tObject = new TableObject( row );
					if( tObject.Output ) {
						if( firstComma )
							SQL.Append( ",\r\n" );
						SQL.Append( "\t\t" );
						if( DatabaseObjects.Count > 1 )
							SQL.AppendFormat( "`{0}`.", tObject.Table );
						SQL.AppendFormat( "`{0}`", tObject.Column );
						if( tObject.Alias != null && tObject.Alias.Length > 0 )
							SQL.AppendFormat( " AS `{0}`", tObject.Alias );
						firstComma = true;
					}
				}
			}
			
			SQL.Append( "\r\nFROM " );

			if( DatabaseObjects.Count > 0 ) {
				if( JoinObjects.Count > 0 ) {
					JoinObject j = JoinObjects[0];
					SQL.AppendFormat( "`{0}`", GetOtherItem( j.TableSrc, j.TableDst, j.TableDst ) );
				}
				else {
					firstComma = false;
					foreach( TableObject table in DatabaseObjects ) {
						if( firstComma )
							SQL.Append( ", " );
						SQL.AppendFormat( "`{0}`", table.Table );
						firstComma = true;
					}
				}
			}

			// Uses the same single-pass JOIN grouping as GetSQL, working on a copy of JoinObjects.
			if( DatabaseObjects.Count > 0 && JoinObjects.Count > 0 ) {

				JoinObjectCollection workingJoin = new JoinObjectCollection();
				foreach( JoinObject j in JoinObjects ) {
					workingJoin.Add( j );
				}

				foreach( TableObject t in DatabaseObjects ) {
					if( t.Table != GetOtherItem( JoinObjects[0].TableSrc, JoinObjects[0].TableDst, JoinObjects[0].TableDst ) ) {

						bool found = false;
						string others = string.Empty;
						previous = false;
						do {
							found = false;
							for( int i = 0; i < workingJoin.Count; i++ ) {
								if( t.Table == workingJoin[i].TableSrc || t.Table == workingJoin[i].TableDst ) {
									if( others == workingJoin[i].TableSrc || others == workingJoin[i].TableDst || others == string.Empty ) {
										if( previous ) {
											SQL.AppendFormat( " AND `{0}`.`{1}` = `{2}`.`{3}`", workingJoin[i].TableSrc, workingJoin[i].ColumnSrc, workingJoin[i].TableDst, workingJoin[i].ColumnDst );
										}
										else {
											SQL.AppendFormat( "\r\n{0} `{1}` ON `{2}`.`{3}` = `{4}`.`{5}`", workingJoin[i].JoinType, t.Table, workingJoin[i].TableSrc, workingJoin[i].ColumnSrc, workingJoin[i].TableDst, workingJoin[i].ColumnDst );
											others = GetOtherItem( workingJoin[i].TableSrc, workingJoin[i].TableDst, t.Table );
										}

										workingJoin.Remove( workingJoin[i] );
										found = true;
										previous = true;
										break;
									}
								}
							}
						} while( found );
					}
				}

				// Tables no join references are appended as ", `T`".
				AppendUnjoinedTables( SQL, ", `{0}`" );
			}


            SQL.Append("\r\n");
			previous = false;
			previousCriteria = false;
			foreach( DataRow row in ColumnTable.Rows ) {
				if( row.RowState != DataRowState.Detached ) {
					TableObject tObject = new TableObject( row );
					previousCriteria = false;

					if( tObject.Criteria != null && tObject.Criteria.Length > 0 ) {
						if( !criteriaMarker )
							SQL.Append( "WHERE   " );

						if( previous )
							SQL.Append( " AND\r\n" );

						if( previous )
							SQL.Append( "\t\t" );

						if( previousCriteria )
							SQL.Append( " OR " );

						SQL.AppendFormat( "(`{0}`.`{1}` {2})", tObject.Table, tObject.Column, tObject.Criteria );
						previous = true;
						previousCriteria = true;
						criteriaMarker = true;
					}

					if( tObject.Or1 != null && tObject.Or1.Length > 0 ) {
						if( !criteriaMarker )
							SQL.Append( "WHERE   " );

						if( previous && !previousCriteria )
							SQL.Append( " AND\r\n\t\t" );

						if( previousCriteria )
							SQL.Append( " OR " );

						SQL.AppendFormat( "(`{0}`.`{1}` {2})", tObject.Table, tObject.Column, tObject.Or1 );
						previousCriteria = true;
						previous = true;
						criteriaMarker = true;
					}

					if( tObject.Or2 != null && tObject.Or2.Length > 0 ) {
						if( !criteriaMarker )
							SQL.Append( "WHERE   " );

						if( previousCriteria )
							SQL.Append( " OR " );

						SQL.AppendFormat( "(`{0}`.`{1}` {2})", tObject.Table, tObject.Column, tObject.Or2 );
						previousCriteria = true;
						previous = true;
						criteriaMarker = true;
					}

					if( tObject.Or3 != null && tObject.Or3.Length > 0 ) {
						if( !criteriaMarker )
							SQL.Append( "WHERE   " );

						if( previousCriteria )
							SQL.Append( " OR " );

						SQL.AppendFormat( "(`{0}`.`{1}` {2})", tObject.Table, tObject.Column, tObject.Or3 );
						previousCriteria = true;
						previous = true;
						criteriaMarker = true;
					}
				}
			}



		  SQL.Append( "\r\n" );
		  firstComma = false;
		  foreach( DataRow row in ColumnTable.Rows )
		  {
				if( row.RowState != DataRowState.Detached )
				{
				  TableObject tObject = new TableObject( row );

				  if( tObject.SortType != null && tObject.SortType.Length > 0 )
				  {
					if( firstComma )
					  SQL.Append( ", " );

					if( !firstComma )
					  SQL.Append( "ORDER BY " );

					if( DatabaseObjects.Count > 1 )
					  SQL.AppendFormat( "`{0}`.", tObject.Table );

					SQL.AppendFormat( "`{0}`", tObject.Column );

					if( String.Compare( tObject.SortType, "Descending", true ) == 0 )
					  SQL.Append( " DESC" );

					firstComma = true;
				  }
				}
			  }

			return SQL.ToString();
		}

		#endregion

		#region Columns and Joins Tables
		/// <summary>
		/// The column order here must match the object array written in ColumnAdded, since rows are
		/// added by position.
		/// </summary>
		private DataTable GetColumnDataTable() {
			DataTable table = new DataTable();
			table.Columns.Add( new DataColumn( "Column", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Alias", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Table", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Output", typeof( bool ) ) );
			table.Columns.Add( new DataColumn( "SortType", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Criteria", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Or1", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Or2", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Or3", typeof( string ) ) );
			return table;
		}

		/// <summary>
		/// Describes joins as source table and column, join type, and destination table and column.
		/// </summary>
		private DataTable GetJoinDataTable() {
			DataTable table = new DataTable();
			table.Columns.Add( new DataColumn( "Source Table", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Source Column", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Join Type", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Dest Table", typeof( string ) ) );
			table.Columns.Add( new DataColumn( "Dest Column", typeof( string ) ) );
			return table;
		}
		#endregion

		#region Events
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.label1.BackColor = System.Drawing.Color.LemonChiffon;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label1.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.label1.Location = new System.Drawing.Point( 8, 8 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 632, 23 );
			this.label1.TabIndex = 0;
			this.label1.Text = " Drag Table or View objects onto this Canvas to Design your Query.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Canvas
			// 
			this.AllowDrop = true;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add( this.label1 );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.Name = "Canvas";
			this.Size = new System.Drawing.Size( 652, 424 );
			this.ResumeLayout( false );

		}

		private void TableMoved( object sender, EventArgs e ) {
			this.Invalidate();
		}

		/// <summary>
		/// Tears a closed table out of every structure. It removes the table's joins, all its
		/// column rows, its DatabaseObjects entry, and then the control. The last step fires
		/// OnControlRemoved, which unwires the table and raises OnCanvasObjectsChanged.
		/// </summary>
		private void TableClosed( object sender, EventArgs e ) {
			bool found = false;
			Table t = sender as Table;

			JoinObjects.Remove( t );
			// Same restart pattern as ColumnRemoved, since removing a row during foreach breaks
			// the enumeration. Each removal also raises the row events that call WriteSQL.
			do {
				found = false;
				foreach( DataRow row in ColumnTable.Rows ) {
					TableObject tObject = new TableObject( row );
					if( tObject.Table == t.TableName ) {
						ColumnTable.Rows.Remove( row );
						found = true;
						break;
					}
				}
			} while( found );

			DatabaseObjects.Remove( t );
			this.Controls.Remove( (Control)sender );
			// A final refresh after every collection has been updated.
			WriteSQL();
		}

		private void _joinTable_RowChanged( object sender, DataRowChangeEventArgs e ) {
			WriteSQL();
		}

		private void _columnTable_RowChanged( object sender, DataRowChangeEventArgs e ) {
			WriteSQL();
		}

		private void Canvas_Resize( object sender, EventArgs e ) {
			this.Invalidate();
		}

		/// <summary>
		/// Copy is allowed only for table-like node types. The loop returns without setting an
		/// effect if a table with that name is already on the canvas or any placed table belongs to
		/// another database. So a query never mixes databases or repeats a table.
		/// </summary>
		private void Canvas_DragOver( object sender, DragEventArgs e ) {
			if( e.Data.GetDataPresent( typeof( NodeInfo ) ) ) {
				NodeInfo nInfo = e.Data.GetData( typeof( NodeInfo ) ) as NodeInfo;

				if( nInfo != null
					&& ( nInfo.ObjectType == SqlObject.SqlObjectType.Table
					|| nInfo.ObjectType == SqlObject.SqlObjectType.View
					|| nInfo.ObjectType == SqlObject.SqlObjectType.SystemTable
					|| nInfo.ObjectType == SqlObject.SqlObjectType.SystemView
					|| nInfo.ObjectType == SqlObject.SqlObjectType.TableFunction
					|| nInfo.ObjectType == SqlObject.SqlObjectType.InlineTableFunction ) ) {
					foreach( TableObject table in DatabaseObjects ) {
						if( table.Table == nInfo.Name ) {
							return;
						}

						if( table.Database != nInfo.Database ) {
							return;
						}
					}
				    e.Effect = DragDropEffects.Copy;
				}
			}
		}

		/// <summary>
		/// The dropped Table comes from OnDropTable. Controls.Add then runs OnControlAdded, which
		/// registers it and hooks its events.
		/// </summary>
		private void Canvas_DragDrop( object sender, DragEventArgs e ) {
			if( e.Data.GetDataPresent( typeof( NodeInfo ) ) ) {
				NodeInfo nInfo = e.Data.GetData( typeof( NodeInfo ) ) as NodeInfo;
				
				if( nInfo != null && OnDropTable != null ) {
					Table t = OnDropTable.Invoke( nInfo );
					// Drag coordinates are in screen space, so they are converted to canvas client
					// coordinates.
					t.Location = this.PointToClient( new Point( e.X, e.Y ) );
					this.Controls.Add( t );
				}
			}
		}

		private void _columnTable_ColumnChanged( object sender, DataColumnChangeEventArgs e ) {
			WriteSQL();
		}

		private void _joinTable_ColumnChanged( object sender, DataColumnChangeEventArgs e ) {
			WriteSQL();
		}

		/// <summary>
		/// Appends each table that no join touches, in the given quoted format, after the joins.
		/// </summary>
		private void AppendUnjoinedTables( StringBuilder SQL, string format ) {
			foreach( TableObject t in DatabaseObjects ) {
				bool joined = false;
				foreach( JoinObject j in JoinObjects ) {
					if( t.Table == j.TableSrc || t.Table == j.TableDst )
						joined = true;
				}
				if( !joined )
					SQL.AppendFormat( format, t.Table );
			}
		}

		/// <summary>
		/// Returns second when first equals compare, ignoring case, and first otherwise. Example:
		/// ("A", "B", "A") gives "B", and ("A", "B", "B") gives "A".
		/// </summary>
		private string GetOtherItem( string first, string second, string compare ) {
			if( String.Compare( first, compare, true ) == 0 ) {
				return second;
			}
			return first;
		}

		/// <summary>
		/// Right-click shows a menu for the first join line under the mouse, then returns. If no
		/// line is hit, it offers Execute, but only when at least one table is placed.
		/// </summary>
		void Canvas_MouseDown( object sender, MouseEventArgs e ) {
			if( this.ClientRectangle.Contains( e.X, e.Y ) && e.Button == MouseButtons.Right ) {

				using( PopupMenu menu = new PopupMenu() ) {
					foreach( JoinObject j in JoinObjects ) {
						if( CheckJoinMousePosition( j, new Point( e.X, e.Y ) ) ) {
							MenuCommand jm = menu.MenuCommands.Add( new MenuCommand( "Join Type" ) );
							// The first item resets the join to INNER JOIN. "All rows from source"
							// maps to LEFT JOIN and "all rows from destination" to RIGHT JOIN,
							// matching the arrow drawn in DrawJoin.
							jm.MenuCommands.Add( CreateMenuCommand( "Inner Join", j, new EventHandler( MenuJoinInner ) ) );
							jm.MenuCommands.Add( CreateMenuCommand( string.Format( "Select all rows from {0}", j.TableSrc ), j, new EventHandler( MenuJoinLeft ) ) );
							jm.MenuCommands.Add( CreateMenuCommand( string.Format( "Select all rows from {0}", j.TableDst ), j, new EventHandler( MenuJoinRight ) ) );
							menu.MenuCommands.Add( CreateMenuCommand( "Delete", j, new EventHandler( MenuJoinDelete ) ) );

							if( menu.MenuCommands.Count > 0 ) {
								Point p = this.PointToScreen( new Point( this.Left + e.X, this.Top + e.Y ) );
								menu.TrackPopup( p );
							}

							return;
						}
					}


					if( DatabaseObjects.Count > 0 ) {
						menu.MenuCommands.Add( new MenuCommand( "Execute", new EventHandler( MenuExecute ) ) );
						if( menu.MenuCommands.Count > 0 ) {
							Point p = this.PointToScreen( new Point( this.Left + e.X, this.Top + e.Y ) );
							menu.TrackPopup( p );
						}
					}
				}
			}
		}

		/// <summary>
		/// The tag carries the join to the shared handlers, which find it again through sender.
		/// </summary>
		private MenuCommand CreateMenuCommand( string name, JoinObject j, EventHandler e ) {
			MenuCommand mc = new MenuCommand( name, e );
			mc.Tag = j;
			return mc;
		}

		/// <summary>
		/// Hit test for a join line. Both points come from the last DrawJoin call, so a join that
		/// was never painted has no usable line yet. "length" is the squared length of the segment.
		/// "nr" is the squared distance from the start point to the mouse projected onto the line,
		/// and "nr2" is the same measured from the end point. "distance" is the perpendicular distance
		/// from Pythagoras. A point counts as a hit when it lies within 3 pixels of the line and
		/// both projections are shorter than the segment, which keeps the hit inside the two ends.
		/// Example: line (0,0)-(10,0), mouse (5,2): length=100, nr=50²/100=25, nr2=25,
		/// distance=√(25+4−25)=2, so it is a hit. A zero-length line gives 0/0 = NaN, every comparison
		/// fails, and it never matches.
		/// </summary>
		private bool CheckJoinMousePosition( JoinObject j, Point p ) {
			double x1 = j.StartPoint.X;
			double y1 = j.StartPoint.Y;
			double x2 = j.EndPoint.X;
			double y2 = j.EndPoint.Y;

			double mouseX = p.X;
			double mouseY = p.Y;

			double mouseDeltaX = mouseX - x1;
			double mouseDeltaY = mouseY - y1;
			double lineDeltaX = x2 - x1;
			double lineDeltaY = y2 - y1;

			double length = Math.Pow( lineDeltaX, 2 ) + Math.Pow( lineDeltaY, 2 );
			double nr = Math.Pow( mouseDeltaX * lineDeltaX + mouseDeltaY * lineDeltaY, 2 ) / length;
			double nr2 = Math.Pow( ( p.X - x2 ) * ( x1 - x2 ) + ( p.Y - y2 ) * ( y1 - y2 ), 2 ) / length;
			double distance = Math.Sqrt( Math.Pow( mouseDeltaX, 2 ) + Math.Pow( mouseDeltaY, 2 ) - nr ); //distance

			if( distance <= 3 && nr < length && nr2 < length ) {
				//if near line then catch
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the join type and calls WriteSQL, which repaints the arrow and raises OnSQLChanged.
		/// </summary>
		void MenuJoinLeft( object sender, EventArgs e ) {
			MenuCommand m = sender as MenuCommand;
			if( m != null ) {
				JoinObject j = m.Tag as JoinObject;
				if( j != null ) {
					j.JoinType = "LEFT JOIN";
					WriteSQL();
				}
			}
		}
		void MenuJoinRight( object sender, EventArgs e ) {
			MenuCommand m = sender as MenuCommand;
			if( m != null ) {
				JoinObject j = m.Tag as JoinObject;
				if( j != null ) {
					j.JoinType = "RIGHT JOIN";
					WriteSQL();
				}
			}
		}
		void MenuJoinInner( object sender, EventArgs e ) {
			MenuCommand m = sender as MenuCommand;
			if( m != null ) {
				JoinObject j = m.Tag as JoinObject;
				if( j != null ) {
					j.JoinType = "INNER JOIN";
					WriteSQL();
				}
			}
		}
		/// <summary>
		/// Removing the join changes the SQL, and the repaint drops its line; if it was first in
		/// the list, the FROM table can change too.
		/// </summary>
		void MenuJoinDelete( object sender, EventArgs e ) {
			MenuCommand m = sender as MenuCommand;
			if( m != null ) {
				JoinObject j = m.Tag as JoinObject;
				if( j != null ) {
					JoinObjects.Remove( j );
					WriteSQL();
				}
			}
		}

		/// <summary>
		/// The canvas does not run the query itself; it only raises OnExecute for the host.
		/// </summary>
		void MenuExecute( object sender, EventArgs e ) {
			if( OnExecute != null ) {
				OnExecute( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Shows a tooltip describing the join under the mouse and clears it when no line is hit.
		/// </summary>
		void Canvas_MouseMove( object sender, MouseEventArgs e ) {
			if( this.ClientRectangle.Contains( e.X, e.Y ) ) {
				foreach( JoinObject j in JoinObjects ) {
					if( CheckJoinMousePosition( j, new Point( e.X, e.Y ) ) ) {
						string tip = string.Empty;
						switch( j.JoinType ) {
							case "INNER JOIN":
								tip = String.Format( "INNER JOIN: {0}.{1} = {2}.{3}", j.TableSrc, j.ColumnSrc, j.TableDst, j.ColumnDst );
								break;
							case "LEFT JOIN":
								tip = String.Format( "OUTER JOIN: {0}.{1} = {2}.{3}", j.TableSrc, j.ColumnSrc, j.TableDst, j.ColumnDst );
								break;
							case "RIGHT JOIN":
								// For RIGHT JOIN the destination side is written first, so both
								// outer-join tips name the table whose rows are all kept before
								// the "=".
								tip = String.Format( "OUTER JOIN: {2}.{3} = {0}.{1}", j.TableSrc, j.ColumnSrc, j.TableDst, j.ColumnDst );
								break;
						}

						// Any join type outside the three cases leaves tip empty, and that empty
						// text is applied as well.
						if( TipLast != tip ) {
							Tip.SetToolTip( this, tip );
							TipLast = tip;
						}

						return;
					}
				}
			}

			// Reached when the pointer is off every join or outside the client area.
			Tip.RemoveAll();
			TipLast = string.Empty;
		}
		#endregion
	}
}
