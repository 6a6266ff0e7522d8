/*
 * A dialog that lists the indexes and key constraints of one SqlTable, shows the chosen one's key
 * columns in an editable grid and its options in check boxes, and turns the edited state into
 * T-SQL. The constructor binds a two-column DataTable to the grid and calls RefreshView, which
 * reloads the table and refills the combo box; choosing a name then fills the grid and options.
 * Save drops the foreign keys that touch the table, drops and recreates the index or constraint,
 * re-adds the foreign keys and runs it all in a transaction. Delete and Save both end by calling
 * RefreshView, so the view always reflects the server afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Belverel.SQLTools.QueryDesigner;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
	/// <summary>
	/// Modal editor for the indexes of the table passed to its constructor.
	/// </summary>
	public class FIndexes : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.TextBox textTableName;
		private System.Windows.Forms.ComboBox comboIndexes;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.DataGrid dataGrid;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.CheckBox checkUnique;
		private System.Windows.Forms.CheckBox checkClustred;
		private System.Windows.Forms.RadioButton radioConstraint;
		private System.Windows.Forms.RadioButton radioIndex;
		private System.Windows.Forms.CheckBox checkIgnoreDupKey;
		private System.Windows.Forms.CheckBox checkRecompute;
		private System.Windows.Forms.CheckBox checkPadIndex;
		private System.Windows.Forms.TextBox textFillFactor;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonNew;
		/// <summary>
		/// The table being edited; set by the constructor, reloaded by RefreshView and read by
		/// every script builder.
		/// </summary>
		private SqlTable _sqlTable;

		public FIndexes( SqlTable table )
		{
			InitializeComponent();

			textTableName.Text = table.Name;
			_sqlTable = table;

			// The DataTable's column names "Column Name" and "Order" are the keys that
			// buttonSave_Click and dt_ColumnChanged read, so renaming them breaks those lookups.
			DataTable dt = CreateDataTable( );
			dt.ColumnChanged += new DataColumnChangeEventHandler( dt_ColumnChanged );
			dataGrid.DataSource = dt;
			// Formating of table
			FormatGrid( dt, dataGrid, false );
			// Runs after the grid is bound because RefreshView reads dataGrid.DataSource to clear
			// stale rows.
			RefreshView();
		}

		private void RefreshView( )
		{
			// Reloads the table metadata so Indexes includes whatever Save or Delete just changed
			// on the server.
			_sqlTable.Refresh( );

			comboIndexes.Items.Clear( );
			comboIndexes.Text = string.Empty;
			comboIndexes.SelectedIndexChanged +=new EventHandler(comboIndexes_SelectedIndexChanged);

			DataTable dt = dataGrid.DataSource as DataTable;

			if (dt != null)
			{
				// Rows are cleared here because when the table has no indexes no selection change
				// happens to refill the grid.
				dt.Rows.Clear();
			}
			
			foreach( SqlIndex indy in _sqlTable.Indexes )
			{
				comboIndexes.Items.Add( indy.Name );
			}

			// Setting SelectedIndex raises SelectedIndexChanged, which fills the grid and options
			// for the first index; with no indexes the combo stays blank and the grid empty.
			if (comboIndexes.Items.Count > 0)
			{
				comboIndexes.SelectedIndex = 0;
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textTableName = new System.Windows.Forms.TextBox();
			this.comboIndexes = new System.Windows.Forms.ComboBox();
			this.dataGrid = new System.Windows.Forms.DataGrid();
			this.checkUnique = new System.Windows.Forms.CheckBox();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.radioConstraint = new System.Windows.Forms.RadioButton();
			this.radioIndex = new System.Windows.Forms.RadioButton();
			this.checkIgnoreDupKey = new System.Windows.Forms.CheckBox();
			this.checkClustred = new System.Windows.Forms.CheckBox();
			this.checkRecompute = new System.Windows.Forms.CheckBox();
			this.checkPadIndex = new System.Windows.Forms.CheckBox();
			this.textFillFactor = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.buttonNew = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Table Name:";
			// 
			// textTableName
			// 
			this.textTableName.Location = new System.Drawing.Point(100, 16);
			this.textTableName.Name = "textTableName";
			this.textTableName.ReadOnly = true;
			this.textTableName.Size = new System.Drawing.Size(288, 21);
			this.textTableName.TabIndex = 0;
			this.textTableName.Text = "textBox1";
			// 
			// comboIndexes
			// 
			this.comboIndexes.Location = new System.Drawing.Point(100, 52);
			this.comboIndexes.Name = "comboIndexes";
			this.comboIndexes.Size = new System.Drawing.Size(216, 21);
			this.comboIndexes.TabIndex = 1;
			// 
			// dataGrid
			// 
			this.dataGrid.CaptionVisible = false;
			this.dataGrid.DataMember = "";
			this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid.Location = new System.Drawing.Point(100, 88);
			this.dataGrid.Name = "dataGrid";
			this.dataGrid.Size = new System.Drawing.Size(288, 100);
			this.dataGrid.TabIndex = 3;
			// 
			// checkUnique
			// 
			this.checkUnique.Location = new System.Drawing.Point(28, 208);
			this.checkUnique.Name = "checkUnique";
			this.checkUnique.TabIndex = 4;
			this.checkUnique.Text = "Create UNIQUE";
			this.checkUnique.EnabledChanged += new System.EventHandler(this.checkUnique_EnabledChanged);
			this.checkUnique.CheckedChanged += new System.EventHandler(this.checkUnique_CheckedChanged);
			// 
			// buttonDelete
			// 
			this.buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDelete.Location = new System.Drawing.Point(220, 380);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.TabIndex = 13;
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 52);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 23);
			this.label2.TabIndex = 8;
			this.label2.Text = "Index Name:";
			// 
			// radioConstraint
			// 
			this.radioConstraint.Location = new System.Drawing.Point(28, 236);
			this.radioConstraint.Name = "radioConstraint";
			this.radioConstraint.TabIndex = 5;
			this.radioConstraint.Text = "Constraint";
			this.radioConstraint.CheckedChanged += new System.EventHandler(this.radioConstraint_CheckedChanged);
			// 
			// radioIndex
			// 
			this.radioIndex.Location = new System.Drawing.Point(28, 260);
			this.radioIndex.Name = "radioIndex";
			this.radioIndex.TabIndex = 6;
			this.radioIndex.Text = "Index";
			this.radioIndex.CheckedChanged += new System.EventHandler(this.radioIndex_CheckedChanged);
			// 
			// checkIgnoreDupKey
			// 
			this.checkIgnoreDupKey.Location = new System.Drawing.Point(140, 260);
			this.checkIgnoreDupKey.Name = "checkIgnoreDupKey";
			this.checkIgnoreDupKey.Size = new System.Drawing.Size(136, 24);
			this.checkIgnoreDupKey.TabIndex = 7;
			this.checkIgnoreDupKey.Text = "Ignore duplicate key";
			// 
			// checkClustred
			// 
			this.checkClustred.Location = new System.Drawing.Point(16, 308);
			this.checkClustred.Name = "checkClustred";
			this.checkClustred.Size = new System.Drawing.Size(160, 24);
			this.checkClustred.TabIndex = 10;
			this.checkClustred.Text = "Create as CLUSTERED";
			// 
			// checkRecompute
			// 
			this.checkRecompute.Location = new System.Drawing.Point(16, 336);
			this.checkRecompute.Name = "checkRecompute";
			this.checkRecompute.Size = new System.Drawing.Size(244, 24);
			this.checkRecompute.TabIndex = 11;
			this.checkRecompute.Text = "Do not automatically recompute statisics";
			// 
			// checkPadIndex
			// 
			this.checkPadIndex.Location = new System.Drawing.Point(300, 268);
			this.checkPadIndex.Name = "checkPadIndex";
			this.checkPadIndex.Size = new System.Drawing.Size(84, 24);
			this.checkPadIndex.TabIndex = 9;
			this.checkPadIndex.Text = "Pad Index";
			// 
			// textFillFactor
			// 
			this.textFillFactor.Location = new System.Drawing.Point(300, 236);
			this.textFillFactor.MaxLength = 3;
			this.textFillFactor.Name = "textFillFactor";
			this.textFillFactor.Size = new System.Drawing.Size(32, 21);
			this.textFillFactor.TabIndex = 8;
			this.textFillFactor.Text = "0";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(340, 236);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(24, 23);
			this.label3.TabIndex = 16;
			this.label3.Text = "%";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(300, 208);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(76, 23);
			this.label4.TabIndex = 17;
			this.label4.Text = "Fill factor:";
			// 
			// buttonSave
			// 
			this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSave.Location = new System.Drawing.Point(308, 380);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.TabIndex = 14;
			this.buttonSave.Text = "Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClose.Location = new System.Drawing.Point(132, 380);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 12;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(12, 212);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(272, 88);
			this.groupBox1.TabIndex = 20;
			this.groupBox1.TabStop = false;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(12, 92);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(68, 23);
			this.label5.TabIndex = 21;
			this.label5.Text = "Columns:";
			// 
			// buttonNew
			// 
			this.buttonNew.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonNew.Location = new System.Drawing.Point(328, 52);
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Size = new System.Drawing.Size(60, 23);
			this.buttonNew.TabIndex = 2;
			this.buttonNew.Text = "New";
			this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
			// 
			// FIndexes
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(402, 416);
			this.ControlBox = false;
			this.Controls.Add(this.buttonNew);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonSave);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textFillFactor);
			this.Controls.Add(this.textTableName);
			this.Controls.Add(this.checkPadIndex);
			this.Controls.Add(this.checkRecompute);
			this.Controls.Add(this.checkClustred);
			this.Controls.Add(this.checkIgnoreDupKey);
			this.Controls.Add(this.radioIndex);
			this.Controls.Add(this.radioConstraint);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.checkUnique);
			this.Controls.Add(this.dataGrid);
			this.Controls.Add(this.comboIndexes);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FIndexes";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Table Indexes";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Returns OK even though the button's designer DialogResult is Cancel; the table reference
		/// is dropped first.
		/// </summary>
		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			_sqlTable = null;
			DialogResult = DialogResult.OK;
			Close();
		}

		// --------------------------------------------------------------
		/// <summary>
		/// Create the Holder Table.
		/// </summary>
		/// <returns>DataTable</returns>
		// --------------------------------------------------------------
		private DataTable CreateDataTable()
		{
			return new DataTable() { Columns = { { "Column Name", typeof( string ) }, { "Order", typeof( string ) } } };
		}

		// --------------------------------------------------------------
		///	<summary>
		/// Format the Datagrid.
		/// </summary>
		/// <param name="dt">DataTable to use to Format with</param>
		/// <param name="dg">DataGrid to Format.</param>
		// --------------------------------------------------------------
		private void FormatGrid(DataTable dt, DataGrid dg, bool readOnly)
		{
			// Builds one table style with two combo-box column styles: column 0 offers the table's
			// column names, column 1 offers "Ascending" and "Descending". buttonSave_Click writes
			// ASC only for the exact string "Ascending" and DESC for anything else.
			DataGridTableStyle ts = new DataGridTableStyle();

			// Applying Styles
			for( int loop = 0; loop < dt.Columns.Count; loop++ )
			{
				switch( loop )
				{
					case 0:
						DataGridComboBoxColumn dgCbCol = new DataGridComboBoxColumn();
						dgCbCol.MappingName = dt.Columns[loop].ColumnName;
						dgCbCol.HeaderText = dt.Columns[loop].Caption;
						dgCbCol.Width = 150;
						dgCbCol.Alignment = HorizontalAlignment.Left;
						dgCbCol.ReadOnly = readOnly;

						foreach( SqlColumn sqlColumn in _sqlTable.Columns )
						{
							dgCbCol.ComboBox.Items.Add( sqlColumn.Name );
						}
						
						ts.GridColumnStyles.Add( dgCbCol );
						break;
					case 1:
						dgCbCol = new DataGridComboBoxColumn();
						dgCbCol.MappingName = dt.Columns[loop].ColumnName;
						dgCbCol.HeaderText = dt.Columns[loop].Caption;
						dgCbCol.Width = 70;
						dgCbCol.Alignment = HorizontalAlignment.Left;
						dgCbCol.ReadOnly = readOnly;

						dgCbCol.ComboBox.Items.Add( "Ascending" );
						dgCbCol.ComboBox.Items.Add( "Descending" );
						ts.GridColumnStyles.Add( dgCbCol );
						break;
				}
			}

			// Finishing off...
			ts.MappingName = dt.TableName;
			ts.AllowSorting = false;
			ts.ReadOnly = readOnly;

			if (dg.TableStyles.Count > 0)
			{
				foreach (System.Windows.Forms.DataGridColumnStyle cs in dg.TableStyles[0].GridColumnStyles)
				{
					cs.MappingName = string.Empty;
				}
			}

			dg.TableStyles.Clear( );
			dg.TableStyles.Add( ts );
		}

		/// <summary>
		/// Looks the typed or chosen name up in the loaded Indexes; when no index has that name, as
		/// for a new name, the grid is left empty and the option controls keep their last values.
		/// </summary>
		private void comboIndexes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			DataTable dt = dataGrid.DataSource as DataTable;

			if (dt != null)
			{
				dt.Rows.Clear();

				SqlIndex indy = _sqlTable.Indexes[comboIndexes.Text] as SqlIndex;

				if (indy != null)
				{
					foreach(SqlKeyColumn keyCol in indy.KeyColumns)
					{
						dt.Rows.Add( new object[]{ keyCol.Name, keyCol.Sort.ToString( ) } );
					}

					checkUnique.Checked = indy.Unique;
					checkClustred.Checked = indy.Clustered;
					radioConstraint.Checked = (indy.KeyType ==  SqlIndex.SqlKeyType.Key);
					radioIndex.Checked = ( indy.KeyType == SqlIndex.SqlKeyType.Index );
					checkIgnoreDupKey.Checked = indy.IgnoreDuplicateKey;
					// Fill factor goes into a text box, and Save later parses it back with
					// Convert.ToInt32.
					textFillFactor.Text = indy.FillFactor.ToString();
					// The check box is the inverse of AutoComputeStats because it reads as "do not
					// recompute".
					checkRecompute.Checked = !indy.AutoComputeStats;
					checkPadIndex.Checked = indy.PadIndex;

					// Disabling Unique for a primary key raises EnabledChanged, and UpdateView
					// then disables the Constraint and Index radios.
					checkUnique.Enabled = !indy.PrimaryKey;
				}
			}
		}

		private void checkUnique_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateView( );
		}

		private void checkUnique_EnabledChanged(object sender, System.EventArgs e)
		{
			UpdateView( );
		}

		/// <summary>
		/// The radios and ignore-duplicate-key follow Unique being both checked and enabled; the
		/// index-only options then follow radioIndex. Because ignore-duplicate-key is assigned
		/// again at the end, its final state depends only on radioIndex.
		/// </summary>
		private void UpdateView()
		{
			radioConstraint.Enabled = ( checkUnique.Checked && checkUnique.Enabled );
			radioIndex.Enabled = ( checkUnique.Checked && checkUnique.Enabled );
			checkIgnoreDupKey.Enabled = ( checkUnique.Checked && checkUnique.Enabled );

			checkRecompute.Enabled = radioIndex.Checked;
			checkIgnoreDupKey.Enabled = radioIndex.Checked;
			checkPadIndex.Enabled = radioIndex.Checked;
			textFillFactor.Enabled = radioIndex.Checked;
		}

		// --------------------------------------------------------------
		///	<summary>
		/// Escape a name for use inside square brackets.
		/// </summary>
		// --------------------------------------------------------------
		private static string QuoteName( string name )
		{
			// Doubles each closing bracket so a name stays inside its [ ] delimiters, e.g. "a]b"
			// becomes "a]]b"; null passes through as null.
			return name == null ? null : name.Replace( "]", "]]" );
		}

		// --------------------------------------------------------------
		///	<summary>
		/// Delete the index.
		/// </summary>
		// --------------------------------------------------------------
		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			// The finally block restores the cursor and reloads the view whether or not the drop
			// succeeded.
			this.Cursor = Cursors.WaitCursor;
			try
			{
				StringBuilder script = new StringBuilder( );

				SqlIndex indy = _sqlTable.Indexes[ comboIndexes.Text ] as SqlIndex;

				if (indy != null)
				{
					// An index is dropped with DROP INDEX table.[name]; any other kind is a
					// constraint and goes through ALTER TABLE ... DROP CONSTRAINT.
					if (indy.KeyType == SqlIndex.SqlKeyType.Index)
					{
						script.Append( "DROP INDEX " );
						script.AppendFormat( "{0}.[{1}]\n", _sqlTable.GetQualifiedName( _sqlTable.Name ), QuoteName( indy.Name ) );
					}
					else
					{
						script.AppendFormat( "ALTER TABLE {0} ", _sqlTable.GetQualifiedName( _sqlTable.Name ) );
						script.AppendFormat( "DROP CONSTRAINT [{0}]\n", QuoteName( indy.Name ) );
					}

					// Server messages during execution are routed to Message, which filters them
					// before showing them.
					_sqlTable.Database.ExecuteSql(Global.ApplicationSettings.QueryTimeout, script.ToString(), null, new SqlDatabase.OnMessageEventHandler(Message));
				}
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				this.Cursor = Cursors.Default;
				RefreshView( );
			}
		}

		// --------------------------------------------------------------
		///	<summary>
		/// Save the Index
		/// </summary>
		// --------------------------------------------------------------
		private void buttonSave_Click(object sender, System.EventArgs e)
		{
			//create an alter table script and execute
			string currentIndy = comboIndexes.Text;

			// A return from validation still runs the finally block, whose RefreshView clears the
			// grid, so unsaved edits are discarded after a validation error.
			this.Cursor = Cursors.WaitCursor;
			try
			{
				DataTable dt = dataGrid.DataSource as DataTable;

				if (dt != null)
				{
					if (dt.Rows.Count == 0)
					{
						MessageBox.Show(this, "Sorry, you cannot create an Index without specifying any columns.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					if (currentIndy.Length == 0)
					{
						MessageBox.Show(this, "Sorry, you cannot create an Index without specifying a name for the Index.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}

					// A null result means the name is not an existing index, so the script only
					// creates.
					SqlIndex indy = _sqlTable.Indexes[comboIndexes.Text] as SqlIndex;

					StringBuilder sb = new StringBuilder( );

					// Script out foreign keys involving this table ...
					foreach( SqlTable table in _sqlTable.Database.UserTables )
					{
						// Each table is refreshed so Relationships is current; the recreate loop
						// reuses these lists without refreshing again.
						table.Refresh();
						foreach( SqlForeignKey indexFk in table.Relationships )
						{
							if ( indexFk.PrimaryKeyTable == _sqlTable.Name )
							{
								sb.Append( indexFk.ScriptDrop( ) );
							}
							else if (indexFk.ForeignKeyTable == _sqlTable.Name)
							{
								sb.Append( indexFk.ScriptDrop( ) );
							}
						}
					}
			
					// Create or Alter Index.
					if ( radioIndex.Checked )
					{
						// An existing key constraint is dropped before CREATE INDEX; an existing
						// plain index is instead rebuilt in place by DROP_EXISTING at the end.
						if ( indy != null )
						{
							if (indy.KeyType == SqlIndex.SqlKeyType.Key)
							{
								sb.AppendFormat( "ALTER TABLE {0} ", _sqlTable.GetQualifiedName( _sqlTable.Name ) );
								sb.AppendFormat( "DROP CONSTRAINT [{0}]\n", QuoteName( indy.Name ) );
							}
						}

						sb.Append( "CREATE " );

						if( checkUnique.Checked )
							sb.Append( "UNIQUE " );

						// Exactly one of CLUSTERED and NONCLUSTERED is always written.
						if( checkClustred.Checked )
							sb.Append( "CLUSTERED " );

						if( !checkClustred.Checked )
							sb.Append( "NONCLUSTERED " );

						sb.AppendFormat( "INDEX [{0}] ON {1} ", QuoteName( comboIndexes.Text ), _sqlTable.GetQualifiedName( _sqlTable.Name ) );
						sb.Append( "(" );

						bool comma = false;
						// Rows (Id, Ascending) and (Name, Descending) produce "([Id] ASC, [Name]
						// DESC) ". A row whose Column Name was never set holds DBNull, the string
						// cast throws, and the catch shows the message.
						foreach( DataRow dr in dt.Rows )
						{
							if ( comma )
								sb.Append( ", " );
							
							sb.AppendFormat( "[{0}]", QuoteName( (string)dr[ "Column Name" ] ));
							
							if ( (string)dr[ "Order" ] == "Ascending" )
								sb.Append( " ASC" );
							else
								sb.Append( " DESC" );

							comma = true;
						}
						sb.Append( ") ");

						// started makes sure WITH is written once and comma separates options;
						// ignore-duplicate-key with fill factor 80 gives "WITH IGNORE_DUP_KEY ,
						// FILLFACTOR = 80 ".
						comma = false;
						bool started = false;
						if (checkIgnoreDupKey.Checked)
						{
							if( ! started )
								sb.Append( "WITH ");

							sb.Append( "IGNORE_DUP_KEY " );
							comma = true;
							started = true;
						}

						if (checkRecompute.Checked)
						{
							if( ! started )
								sb.Append( "WITH ");

							if ( comma )
								sb.Append( ", " );

							sb.Append( "STATISTICS_NORECOMPUTE " );
							comma = true;
							started = true;
						}
				
						if (checkPadIndex.Checked)
						{
							if( ! started )
								sb.Append( "WITH ");

							if ( comma )
								sb.Append( ", " );

							sb.Append( "PAD_INDEX " );
							started = true;
							comma = true;
						}

						// Non-numeric text makes Convert.ToInt32 throw, which the catch reports; 0
						// leaves FILLFACTOR out.
						if (Convert.ToInt32( textFillFactor.Text ) > 0)
						{
							if( ! started )
								sb.Append( "WITH ");
							
							if ( comma )
								sb.Append( ", " );

							sb.AppendFormat( "FILLFACTOR = {0} ", textFillFactor.Text );
							comma = true;
							started = true;
						}

						if ( indy != null && indy.KeyType == SqlIndex.SqlKeyType.Index )
						{
							if( ! started )
								sb.Append( "WITH ");

							if ( comma )
								sb.Append( ", " );

							sb.Append( "DROP_EXISTING " );
						}
					}
					else
					// Create as a Key
					{
						// The key branch drops the existing object, index or constraint, before
						// adding it back as a constraint.
						if ( indy != null )
						{
							if ( indy.KeyType == SqlIndex.SqlKeyType.Index )
							{
								sb.Append( "DROP INDEX " );
								sb.AppendFormat( "{0}.[{1}]\n", _sqlTable.GetQualifiedName( _sqlTable.Name ), QuoteName( indy.Name ) );
							}
							else
							{
								sb.AppendFormat( "ALTER TABLE {0} ", _sqlTable.GetQualifiedName( _sqlTable.Name ) );
								sb.AppendFormat( "DROP CONSTRAINT [{0}]\n", QuoteName( indy.Name ) );
							}
						}

						sb.AppendFormat( "ALTER TABLE {0} ", _sqlTable.GetQualifiedName( _sqlTable.Name ) );
						sb.AppendFormat( "ADD CONSTRAINT [{0}] ", QuoteName( comboIndexes.Text ) );

						// A primary key stays a primary key whatever Unique shows, since Unique is
						// disabled for it.
						if ( indy != null && indy.PrimaryKey )
						{
							sb.Append( "PRIMARY KEY " );
						}
						else
						if( checkUnique.Checked )
							sb.Append( "UNIQUE " );

						if( checkClustred.Checked )
							sb.Append( "CLUSTERED " );

						if( !checkClustred.Checked )
							sb.Append( "NONCLUSTERED " );

						sb.Append( "(" );

						bool comma = false;
						foreach( DataRow dr in dt.Rows )
						{
							if ( comma )
								sb.Append( ", " );
							
							sb.AppendFormat( "[{0}]", QuoteName( (string)dr[ "Column Name" ] ));
							
							if ( (string)dr[ "Order" ] == "Ascending" )
								sb.Append( " ASC" );
							else
								sb.Append( " DESC" );

							comma = true;
						}
						sb.Append( ") ");
					}
			
					// End of Script
					sb.Append( "\nGO\n" );


					// Recreate FK's
					foreach( SqlTable table in _sqlTable.Database.UserTables )
					{
						foreach( SqlForeignKey indexFk in table.Relationships )
						{
							if ( indexFk.PrimaryKeyTable == _sqlTable.Name )
							{
								sb.Append( indexFk.ScriptCreate( ) );
							}
							else if (indexFk.ForeignKeyTable == _sqlTable.Name)
							{
								sb.Append( indexFk.ScriptCreate( ) );
							}
						}
					}
					_sqlTable.Database.ExecuteSqlInTransaction( Global.ApplicationSettings.QueryTimeout, sb.ToString(), true, null, new SqlDatabase.OnMessageEventHandler( Message ) );

					MessageBox.Show(this, "Command Completed Successfully", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (System.Exception ex)
			{
				MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// Reloads and reselects the first name that starts with the saved name, so "IX_A"
				// selects "IX_AB" if that is listed first; an empty saved name matches the first
				// item.
				RefreshView( );
				this.Cursor = Cursors.Default;

				for (int i = 0; i < comboIndexes.Items.Count; i++)
				{
					if (comboIndexes.Items[i].ToString().StartsWith( currentIndy ))
					{
						comboIndexes.SelectedIndex = i;
						break;
					}
				}
			}
		}

		private void buttonNew_Click(object sender, System.EventArgs e)
		{	
			DataTable dt = dataGrid.DataSource as DataTable;

			if (dt != null)
			{
				// Generates a name such as "IX_Orders_000000FF" from a new Guid's hash formatted
				// as eight hex digits; nothing reaches the server until Save.
				comboIndexes.Text = string.Format("IX_{0}_{1:X8}", _sqlTable.Name, System.Guid.NewGuid().GetHashCode());
				dt.Rows.Clear();
				checkUnique.Checked = false;
				checkClustred.Checked = false;
				radioConstraint.Checked = false;
				radioIndex.Checked = true;
				checkIgnoreDupKey.Checked = false;
				textFillFactor.Text = "0";
				checkRecompute.Checked = false;
				checkPadIndex.Checked = false;
				// Re-enables Unique, which a previously shown primary key may have disabled.
				checkUnique.Enabled = true;
			}
		}

		// --------------------------------------------------------------
		///	<summary>
		/// SQL Message handler, used to display any server errors.
		/// </summary>
		/// <param name="message">Text message.</param>
		/// <param name="severity">Serverity of message.</param>
		// --------------------------------------------------------------
		private void Message(string message, int severity)
		{
			// Skips blank messages and those starting with IF, CREATE, DROP, ALTER or the success
			// text; IndexOf returning 0 means the word is at the start.
			string testMessage = message.Trim();
			if (testMessage.Length > 0 && testMessage.IndexOf("IF") != 0
				&& testMessage.IndexOf("CREATE") != 0
				&& testMessage.IndexOf("DROP") != 0
				&& testMessage.IndexOf("ALTER") != 0
				&& testMessage.IndexOf("Command Completed Successfully") != 0 )
			{
				MessageBox.Show(this, CleanUp( message ), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Strips leading carriage returns and line feeds one at a time by recursion, e.g.
		/// "\r\nError" becomes "Error"; trailing ones stay and null is returned unchanged.
		/// </summary>
		private string CleanUp( string message )
		{
			if (message != null)
			{
				if (message.StartsWith( "\r" ))
				{
					return CleanUp( message.Substring( 1 ) );
				}
				else
				if (message.StartsWith( "\n" ))
				{
					return CleanUp( message.Substring( 1 ) );
				}
			}
			return message;
		}

		/// <summary>
		/// Fires on every cell change; once Order is set to "Ascending" the event fires again but
		/// the value is no longer DBNull, so the recursion stops.
		/// </summary>
		private void dt_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			if (e.Row["Order"] == DBNull.Value)
			{
				e.Row["Order"] = "Ascending";
			}
		}

		/// <summary>
		/// Radio changes re-run UpdateView so the index-only options follow the selected kind.
		/// </summary>
		private void radioConstraint_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateView( );
		}

		private void radioIndex_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateView( );
		}
	}
}
