/*
 * Compares the schemas of two SQL Server databases, A and B, and builds a script that makes B
 * match A. The form lists the registered MsSql connections and their databases. Compare runs the
 * DatabaseDifference engine on a worker thread while a modal progress dialog is shown. Each
 * difference the engine reports is sent back to the UI thread and added as a row of a DataTable
 * that is bound to the grid. The rows whose Sync box is ticked are turned into one script, which
 * is either opened in a new script window or run against database B.
 */
using System;
using System.Data;
using System.CodeDom.Compiler;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
	public class FDatabaseDifference : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.Button buttonScriptChanges;
		private System.Windows.Forms.Button buttonCompare;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox listServerA;
		private System.Windows.Forms.ComboBox listDatabaseA;
		private System.Windows.Forms.ComboBox listDatabaseB;
		private System.Windows.Forms.ComboBox listServerB;
		private System.Windows.Forms.Label label5;
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button buttonSynchronize;
		private System.Windows.Forms.Button buttonOptions;
		private System.Windows.Forms.DataGridView gridDifference;
		/// <summary>
		/// The one engine instance for this form. Its Differences collection is looked up by each
		/// row's Key column, so grid rows are only meaningful for the most recent Compare run.
		/// </summary>
		private DatabaseDifference diffEngine;
		private System.Windows.Forms.ToolStripContainer toolStripContainer1;
		
		/// <summary>
		/// Created on first use by the TheDataTable getter, so the columns exist before the grid is
		/// bound in the constructor.
		/// </summary>
		private DataTable _theDataTable;
		public DataTable TheDataTable
		{
			get
			{
				if (_theDataTable == null)
				{
					_theDataTable = GetDefaultDataTable();
				}
				return _theDataTable;
			}
		}
		
		/// <summary>
		/// Shared by every diff-tool launch from the grid. keepFiles is false, so the files are
		/// marked for deletion when the collection is cleaned up.
		/// </summary>
		TempFileCollection tempFiles = new TempFileCollection(Path.GetTempPath(), false);

		/// <summary>
		/// These option flags are toggled from the Options menu. Ignore_Key_Names and
		/// Calculate_Object_Dependencies are copied into the engine only when Compare is clicked.
		/// Run_In_Transaction is read when Synchronize runs.
		/// </summary>
		private bool Ignore_Key_Names = true;
		private bool Run_In_Transaction = true;
		private bool Calculate_Object_Dependencies = true;
		
		/// <summary>
		/// The order matters here. Setting a server combo's SelectedIndex raises its
		/// SelectedIndexChanged handler, which fills the matching database combo, so the database
		/// lists can be searched only after the servers are selected.
		/// </summary>
		public FDatabaseDifference(string serverName, string databaseName)
		{
			InitializeComponent();

			Icon = Global.MainForm.Icon;
			
			//Setup Results Grid
			this.gridDifference.AllowUserToAddRows = false;
			// The grid shows the DefaultView and not the table, so its row indexes follow the
			// view's sort order. The click handler depends on this.
			this.gridDifference.DataSource = TheDataTable.DefaultView;
			((DataView)this.gridDifference.DataSource).Sort = "SortKey, Name";
			this.gridDifference.CellContentClick += new DataGridViewCellEventHandler(gridDifference_CellContentClick);

			// FormatGrid reads the columns generated from the bound table, so it has to come after
			// DataSource is set.
			FormatGrid(TheDataTable, this.gridDifference, false);

			//add sql servers
			foreach (SqlServerConnection sqlServer in Global.SqlServers)
			{
				// Only MsSql connections are offered. Any other SqlServerConnection kind is left
				// out of both lists.
				if (sqlServer is MsSqlServerConnection)
				{
					listServerA.Items.Add(sqlServer.Name);
					listServerB.Items.Add(sqlServer.Name);
				}
			}

			// Selecting index 0 fires the server handlers. For B, this already defaults B's
			// database to whatever A's database is at this moment.
			if (listServerA.Items.Count > 0)
				listServerA.SelectedIndex = 0;
			
			if (listServerB.Items.Count > 0)
				listServerB.SelectedIndex = 0;

			//set selected index based on calling database
			for (int i = 0; i < listServerA.Items.Count; i++)
			{
				if (listServerA.Items[i].ToString() == serverName)
				{
					listServerA.SelectedIndex = i;
					break;
				}
			}

			// listDatabaseA was filled by the handler that ran when serverName was selected. If
			// databaseName is not found, A keeps its first database.
			for (int i = 0; i < listDatabaseA.Items.Count; i++)
			{
				if (listDatabaseA.Items[i].ToString() == databaseName)
				{
					listDatabaseA.SelectedIndex = i;
					//this select databaseB
					listServerB_SelectedIndexChanged(this, EventArgs.Empty);
					break;
				}
			}
			
			// Both buttons stay disabled until a Compare finds at least one difference.
			buttonScriptChanges.Enabled = false;
			buttonSynchronize.Enabled = false;

			//diFF engine
			diffEngine = new DatabaseDifference();
			// ObjectDifferent is raised from the compare worker thread, so its handler marshals
			// rows onto the UI thread.
			diffEngine.ObjectDifferent += new DatabaseDifference.DifferenceEventHander(diffEngine_ObjectDifferent);
		}
		
		/// <summary>
		/// Clicking a Name link opens an external diff of that object's compare script from A and
		/// from B. The row's Sync flag is passed in and read back, so the user can change the
		/// selection from inside the diff tool.
		/// </summary>
		private void gridDifference_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// Column 2 is Name: Sync, Type and Name are the first three columns of
			// GetDefaultDataTable, and FormatGrid puts the link column back at the same index.
			// Header clicks have RowIndex -1.
			if (e.RowIndex > -1 && e.ColumnIndex == 2)
			{
				try
				{
					this.Cursor = Cursors.WaitCursor;

					// The index is resolved through the sorted DataView, not TheDataTable.Rows,
					// because the grid shows rows in view order.
					DataRowView row = ((DataView)this.gridDifference.DataSource)[e.RowIndex];
					if (row != null)
					{
						DatabaseDifference.DatabaseDifferenceObject o = diffEngine.Differences[row["Key"].ToString()] as DatabaseDifference.DatabaseDifferenceObject;
						if (o != null)
						{
							string diffAName = string.Format("[{0}].[{1}].{2}", listServerA.Text, listDatabaseA.Text, row["Name"].ToString());
							string diffA = string.Empty;

							if (o.TheObject != null)
								diffA = o.TheObject.ScriptCompareScript();

							string diffBName = string.Format("[{0}].[{1}].{2}", listServerB.Text, listDatabaseB.Text, row["Name"].ToString());
							string diffB = string.Empty;

							if (o.TheOriginalObject != null)
								diffB = o.TheOriginalObject.ScriptCompareScript();
							
							DisplayDifference diffTool = DisplayDifference.GetDifferenceTool();
							
							// The diff tool starts with the current Sync value, and whatever
							// Result it ends with is written back to the row.
							diffTool.Result = ((bool)row["Sync"] == true);
							
							diffTool.DisplayDifferences(tempFiles, diffA, diffAName, diffB, diffBName);
							
							row["Sync"] = diffTool.Result;
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, Global.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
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
			this.buttonClose = new System.Windows.Forms.Button();
			this.buttonScriptChanges = new System.Windows.Forms.Button();
			this.buttonCompare = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.listDatabaseA = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.listServerA = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.listDatabaseB = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.listServerB = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.buttonSynchronize = new System.Windows.Forms.Button();
			this.buttonOptions = new System.Windows.Forms.Button();
			this.gridDifference = new System.Windows.Forms.DataGridView();
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridDifference)).BeginInit();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		    this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClose.Location = new System.Drawing.Point(584, 468);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 11;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// buttonScriptChanges
			// 
			this.buttonScriptChanges.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))); 
			this.buttonScriptChanges.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonScriptChanges.Location = new System.Drawing.Point(464, 468);
			this.buttonScriptChanges.Name = "buttonScriptChanges";
			this.buttonScriptChanges.Size = new System.Drawing.Size(104, 23);
			this.buttonScriptChanges.TabIndex = 10;
			this.buttonScriptChanges.Text = "Script Changes";
			this.buttonScriptChanges.Click += new System.EventHandler(this.buttonScriptChanges_Click);
			// 
			// buttonCompare
			// 
			this.buttonCompare.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonCompare.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCompare.Location = new System.Drawing.Point(328, 468);
			this.buttonCompare.Name = "buttonCompare";
			this.buttonCompare.Size = new System.Drawing.Size(120, 23);
			this.buttonCompare.TabIndex = 9;
			this.buttonCompare.Text = "Compare Databases";
			this.buttonCompare.Click += new System.EventHandler(this.buttonCompare_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.listDatabaseA);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.listServerA);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 40);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(300, 144);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Database A (Master)";
			// 
			// listDatabaseA
			// 
			this.listDatabaseA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.listDatabaseA.Location = new System.Drawing.Point(16, 104);
			this.listDatabaseA.Name = "listDatabaseA";
			this.listDatabaseA.Size = new System.Drawing.Size(208, 21);
			this.listDatabaseA.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 23);
			this.label2.TabIndex = 3;
			this.label2.Text = "Database:";
			// 
			// listServerA
			// 
			this.listServerA.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.listServerA.Location = new System.Drawing.Point(16, 48);
			this.listServerA.Name = "listServerA";
			this.listServerA.Size = new System.Drawing.Size(208, 21);
			this.listServerA.TabIndex = 1;
			this.listServerA.SelectedIndexChanged += new System.EventHandler(this.listServerA_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Server:";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.listDatabaseB);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.listServerB);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Location = new System.Drawing.Point(356, 40);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(300, 144);
			this.groupBox2.TabIndex = 3;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Database B";
			// 
			// listDatabaseB
			// 
			this.listDatabaseB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.listDatabaseB.Location = new System.Drawing.Point(16, 104);
			this.listDatabaseB.Name = "listDatabaseB";
			this.listDatabaseB.Size = new System.Drawing.Size(208, 21);
			this.listDatabaseB.TabIndex = 5;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(100, 23);
			this.label3.TabIndex = 3;
			this.label3.Text = "Database:";
			// 
			// listServerB
			// 
			this.listServerB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.listServerB.Location = new System.Drawing.Point(16, 48);
			this.listServerB.Name = "listServerB";
			this.listServerB.Size = new System.Drawing.Size(208, 21);
			this.listServerB.TabIndex = 4;
			this.listServerB.SelectedIndexChanged += new System.EventHandler(this.listServerB_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 23);
			this.label4.TabIndex = 1;
			this.label4.Text = "Server:";
			// 
			// label5
			// 
			this.label5.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.label5.BackColor = System.Drawing.Color.LemonChiffon;
			this.label5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label5.Location = new System.Drawing.Point(8, 8);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(648, 23);
			this.label5.TabIndex = 10;
			this.label5.Text = " Compare Database A to Database B to Make Database B the same as Database A";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonSynchronize
			// 
			this.buttonSynchronize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))); 
			this.buttonSynchronize.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSynchronize.Location = new System.Drawing.Point(192, 468);
			this.buttonSynchronize.Name = "buttonSynchronize";
			this.buttonSynchronize.Size = new System.Drawing.Size(120, 23);
			this.buttonSynchronize.TabIndex = 8;
			this.buttonSynchronize.Text = "Synchronize";
			this.buttonSynchronize.Click += new System.EventHandler(this.buttonSynchronize_Click);
			// 
			// buttonOptions
			// 
			this.buttonOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))); 
			this.buttonOptions.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOptions.Location = new System.Drawing.Point(8, 468);
			this.buttonOptions.Name = "buttonOptions";
			this.buttonOptions.Size = new System.Drawing.Size(96, 23);
			this.buttonOptions.TabIndex = 7;
			this.buttonOptions.Text = "Options";
			this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
			// 
			// gridDifference
			// 
			this.gridDifference.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.gridDifference.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gridDifference.Location = new System.Drawing.Point(8, 190);
			this.gridDifference.Name = "gridDifference";
			this.gridDifference.Size = new System.Drawing.Size(648, 267);
			this.gridDifference.TabIndex = 12;
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.AutoScroll = true;
			this.toolStripContainer1.ContentPanel.BackColor = System.Drawing.SystemColors.Window;
			this.toolStripContainer1.ContentPanel.Controls.Add(this.gridDifference);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.buttonOptions);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.buttonSynchronize);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.label5);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.groupBox2);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.groupBox1);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.buttonCompare);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.buttonScriptChanges);
			this.toolStripContainer1.ContentPanel.Controls.Add(this.buttonClose);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(666, 503);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Size = new System.Drawing.Size(666, 528);
			this.toolStripContainer1.TabIndex = 13;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// FDatabaseDifference
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(666, 528);
			this.Controls.Add(this.toolStripContainer1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "FDatabaseDifference";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Database Schema Differences";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridDifference)).EndInit();
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Refills A's database list from the selected connection and selects the first database.
		/// Any error while listing databases is swallowed, which leaves the list empty.
		/// </summary>
		private void listServerA_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.listDatabaseA.Items.Clear();
			try
			{
				this.Cursor = Cursors.WaitCursor;
				SqlServerConnection sqlServer = Global.SqlServers.GetByConnectionName(this.listServerA.Text);
				if (sqlServer != null)
				{
					foreach (SqlDatabase database in sqlServer.GetServer().Databases)
					{
						this.listDatabaseA.Items.Add(database.Name);
					}

					if (listDatabaseA.Items.Count > 0)
						listDatabaseA.SelectedIndex = 0;
				}
			}
			catch { //Ignore Errors
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Same as the A handler, but afterwards it prefers the database whose name equals A's
		/// current database. It falls back to index 0 when no name matches.
		/// </summary>
		private void listServerB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.listDatabaseB.Items.Clear();
			try
			{
				this.Cursor = Cursors.WaitCursor;
				SqlServerConnection sqlServer = Global.SqlServers.GetByConnectionName(this.listServerB.Text);
				if (sqlServer != null)
				{
					foreach (SqlDatabase database in sqlServer.GetServer().Databases)
					{
						this.listDatabaseB.Items.Add(database.Name);
					}

					if (listDatabaseB.Items.Count > 0)
						listDatabaseB.SelectedIndex = 0;
					
					//default to the same Database as A
					for (int i = 0; i < listDatabaseB.Items.Count; i++)
					{
						if (listDatabaseB.Items[i].ToString() == listDatabaseA.Text)
						{
							listDatabaseB.SelectedIndex = i;
							break;
						}
					}
				}
			}
			catch { //Ignore Errors
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Runs a full comparison. The grid is cleared first, and the engine receives the current
		/// option flags. The Script Changes and Synchronize buttons are then enabled only when the
		/// returned count is non-zero.
		/// </summary>
		private void buttonCompare_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				SqlServerConnection serverA = Global.SqlServers.GetByConnectionName(listServerA.Text);
				SqlServerConnection serverB = Global.SqlServers.GetByConnectionName(listServerB.Text);

				SqlDatabase databaseA = serverA.GetServer().Databases[listDatabaseA.Text];
				SqlDatabase databaseB = serverB.GetServer().Databases[listDatabaseB.Text];

				databaseA.Refresh();
				databaseB.Refresh();
				
				// Rows from the previous run are removed before the engine starts raising
				// ObjectDifferent for the new run.
				ClearDataTable();

				diffEngine.Ignore_Key_Names = Ignore_Key_Names;
				diffEngine.Calculate_Object_Dependencies = Calculate_Object_Dependencies;
				
				using (FExportProgress fProgress = new FExportProgress("Comparing"))
				{
	        		//call thread
					ThreadCompareDatabaseDelegate databaseCompare = new ThreadCompareDatabaseDelegate(ThreadCompareDatabase);
					// The delegate's BeginInvoke runs ThreadCompareDatabase on a thread-pool
					// thread. ShowDialog then blocks the UI here while still processing the
					// marshalled row events.
					IAsyncResult ar = databaseCompare.BeginInvoke(databaseA, databaseB, fProgress, null, null);
											
					fProgress.ShowDialog(this);

					// EndInvoke waits for the worker and rethrows any exception it raised. A
					// failed compare therefore propagates out of this click handler.
					int count = databaseCompare.EndInvoke(ar);
					if (count == 0)
					{
						buttonScriptChanges.Enabled = false;
						buttonSynchronize.Enabled = false;
						MessageBox.Show(this, "The Databases are identical.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
					}else{
						buttonScriptChanges.Enabled = true;
						buttonSynchronize.Enabled = true;
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				this.gridDifference.Cursor = Cursors.Default;
				this.Cursor = Cursors.Default;
			}
		}

		private delegate int ThreadCompareDatabaseDelegate(SqlDatabase databaseA, SqlDatabase databaseB, IProgressUpdate fProgress);
        /// <summary>
        /// Worker-thread body of Compare. It returns the engine's count and then sorts both
        /// databases' object lists with SqlObjectSorter.
        /// </summary>
        private int ThreadCompareDatabase(SqlDatabase databaseA, SqlDatabase databaseB, IProgressUpdate fProgress)
        {
	        try
			{
				int count = diffEngine.Compare(databaseA, databaseB, fProgress);
				
				databaseA.Objects.Sort(new SqlObjectSorter());
				databaseB.Objects.Sort(new SqlObjectSorter());

				return count;
			}
	        catch
	        {
	        	throw;
	        }
	        finally
	        {
            	// Completed runs in finally, so the progress dialog is signalled on both success
            	// and failure.
            	if (fProgress != null)
		            fProgress.Completed();
	        }
        }

		/// <summary>
		/// When called off the UI thread, it re-posts itself through BeginInvoke with the same
		/// arguments and returns. The second call then finds InvokeRequired false and appends the
		/// row, so TheDataTable is only modified on the UI thread.
		/// </summary>
		private void diffEngine_ObjectDifferent(object sender, DatabaseDifference.DatabaseDifferenceObject o, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				//Just forward the message to the delegate on the Main Form
				this.BeginInvoke( new DatabaseDifference.DifferenceEventHander(diffEngine_ObjectDifferent), new object[] {sender, o, e});
				return;
			}
			
			AppendToDataTable(o);
		}
		
		/// <summary>
		/// Opens the generated script in a new script window on server B and database B, then
		/// closes this form. If scripting throws, the exception propagates and Close is skipped.
		/// </summary>
		private void buttonScriptChanges_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;

			try
			{
				FMain mainForm = Global.MainForm as FMain;
				if (mainForm != null)
				{
					mainForm.CreateNewScriptWindow(listServerB.Text, listDatabaseB.Text, ScriptChanges());
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}

			this.Close();
		}

		/// <summary>
		/// Runs ThreadScriptChanges on a worker behind a "Scripting Objects" progress dialog and
		/// returns the finished script text.
		/// </summary>
		private string ScriptChanges()
		{
			// The combo texts are read here on the UI thread and passed in as strings, so the
			// worker never touches the controls.
			string serverAName = this.listServerA.Text;
			string databaseAName = this.listDatabaseA.Text;
			string serverBName = this.listServerB.Text;
			string databaseBName = this.listDatabaseB.Text;

			using (FExportProgress fProgress = new FExportProgress("Scripting Objects"))
			{
				//call thread
				ThreadScriptChangesDelegate databaseScript = new ThreadScriptChangesDelegate(ThreadScriptChanges);
				IAsyncResult ar = databaseScript.BeginInvoke(serverAName, databaseAName, serverBName, databaseBName, fProgress, null, null);
				
				fProgress.ShowDialog(this);

				return databaseScript.EndInvoke(ar);
			}
		}
		
		private delegate string ThreadScriptChangesDelegate(string serverA, string databaseA, string serverB, string databaseB, IProgressUpdate fProgress);
        /// <summary>
        /// Builds the script in this order: USE of database B, foreign key drops, user types from
        /// A, the change script of every ticked row, and finally recreation of the dropped foreign
        /// keys. Only the keys on altered tables are recreated. The keys that reference dropped
        /// tables stay dropped.
        /// </summary>
        private string ThreadScriptChanges(string serverAName, string databaseAName, string serverBName, string databaseBName, IProgressUpdate fProgress)
        {
        	try
        	{
        		int done = 0;
	        	
	        	StringBuilder prefix = new StringBuilder();
	        	StringBuilder postfix = new StringBuilder();
	        	
		        // The name is bracket-quoted with ] doubled. For example, a]b becomes USE [a]]b].
		        // A null name gives USE [].
		        prefix.AppendFormat("USE [{0}]\r\n", (databaseBName ?? string.Empty).Replace("]", "]]"));
		        prefix.Append("GO\r\n");

				SqlDatabase serverADatabase = Global.SqlServers.GetByConnectionName(serverAName).GetServer().Databases[databaseAName];
				SqlDatabase serverBDatabase = Global.SqlServers.GetByConnectionName(serverBName).GetServer().Databases[databaseBName];
		        
				// For each altered table, every foreign key in B whose ForeignKeyTable and owner
				// match is dropped in the prefix and re-created in the postfix. Any entry that is
				// not a SqlTable is skipped.
				foreach (object changed in TableChanges())
				{
					SqlTable table = changed as SqlTable;
					if (table == null)
						continue;
					foreach (SqlTable t in serverBDatabase.UserTables)
					{
						foreach (SqlForeignKey foreignKey in t.Relationships)
						{
							if (foreignKey.ForeignKeyTable == table.Name &&
								foreignKey.ForeignKeyTableOwner == table.Owner)
							{
								prefix.Append(foreignKey.ScriptDrop());
								postfix.Append(foreignKey.ScriptCreate());
							}
						}
					}
				}

				// Foreign keys that match a table being dropped get only a drop script and no
				// recreate.
				foreach (SqlTable table in TableDrops())
				{
					foreach (SqlTable t in serverBDatabase.UserTables)
					{
						foreach (SqlForeignKey foreignKey in t.Relationships)
						{
							if (foreignKey.ForeignKeyTable == table.Name &&
								foreignKey.ForeignKeyTableOwner == table.Owner)
							{
								prefix.Append(foreignKey.ScriptDrop());
							}
						}
					}
				}

		        // Every user type of database A is scripted, whether or not its row is ticked.
		        foreach (SqlType userType in serverADatabase.UserTypes)
				{
					prefix.Append(userType.ScriptCreate());
				}
				
				// Rows are visited in TheDataTable.Rows order, which is the order of insertion,
				// not the grid's sorted view order.
				foreach (DataRow row in TheDataTable.Rows)
				{
					done++;

					if (Convert.ToBoolean(row["Sync"]) == true)
					{
						DatabaseDifference.DatabaseDifferenceObject o = diffEngine.Differences[row["Key"].ToString()] as DatabaseDifference.DatabaseDifferenceObject;

						if (o != null)
						{
							prefix.Append(o.GetChangeScript());
						}
					}
					// Progress is reported for every row, ticked or not, so the total equals the
					// row count.
					fProgress.Progress(0, TheDataTable.Rows.Count, done);
				}

				//Re-Create forignkeys
				prefix.Append(postfix.ToString());
				
				return prefix.ToString();
        	}
	        catch
	        {
	        	throw;
	        }
	        finally
	        {
            	if (fProgress != null)
		            fProgress.Completed();
	        }
        }

        /// <summary>
        /// Collects the objects of ticked rows whose type is Table or Index and whose Action is
        /// ALTER. It takes TheOriginalObject, the object the click handler shows under database B.
        /// </summary>
        private SqlObjectCollection TableChanges()
		{
			SqlObjectCollection co = new SqlObjectCollection();

			foreach (DataRow row in TheDataTable.Rows)
			{
				if (Convert.ToBoolean(row["Sync"]) == true)
				{
					SqlObject.SqlObjectType type = (SqlObject.SqlObjectType) Convert.ToInt32(row["ObjectType"]);
	            	if ((type == SqlObject.SqlObjectType.Table ||
	            	     type == SqlObject.SqlObjectType.Index) &&
	            	    Convert.ToString(row["Action"]) == "ALTER")
					{
						DatabaseDifference.DatabaseDifferenceObject o = diffEngine.Differences[row["Key"].ToString()] as DatabaseDifference.DatabaseDifferenceObject;
						co.Add(o.TheOriginalObject);
					}
				}
			}

			return co;
		}

		/// <summary>
		/// Same filter as TableChanges but for DROP rows. It takes TheObject, because DROP comes
		/// from MISSING(A).
		/// </summary>
		private SqlObjectCollection TableDrops()
		{
			SqlObjectCollection co = new SqlObjectCollection();

			foreach (DataRow row in TheDataTable.Rows)
			{
				if (Convert.ToBoolean(row["Sync"]) == true)
				{
					SqlObject.SqlObjectType type = (SqlObject.SqlObjectType) Convert.ToInt32(row["ObjectType"]);
	            	
					if ((type == SqlObject.SqlObjectType.Table ||
	            	     type == SqlObject.SqlObjectType.Index) &&
	            	    Convert.ToString(row["Action"]) == "DROP")
					{
						DatabaseDifference.DatabaseDifferenceObject o = diffEngine.Differences[row["Key"].ToString()] as DatabaseDifference.DatabaseDifferenceObject;
						co.Add(o.TheObject);
					}
				}
			}

			return co;
		}
		
		/// <summary>
		/// Asks for confirmation, builds the script, and runs it on database B, inside a
		/// transaction when Run_In_Transaction is set. It then refreshes the main tree for B and
		/// offers a new Compare. Errors are shown in a message box instead of being thrown.
		/// </summary>
		private void buttonSynchronize_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;

				string message = string.Format("You are about to make permanent changes to [{0}].[{1}]\n\nDo you wish to Continue?", listServerB.Text, listDatabaseB.Text);
				
				if (MessageBox.Show(this, message, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					string sql = ScriptChanges();
					
					// Repaints the form after the dialogs close and before the possibly long
					// execution blocks the UI thread.
					this.Update();
					
					if (this.Run_In_Transaction)
					{
						Global.SqlServers.GetByConnectionName(this.listServerB.Text).GetServer().Databases[this.listDatabaseB.Text].ExecuteSqlInTransaction(Global.ApplicationSettings.QueryTimeout, sql, true, null, null);
					}else{
						Global.SqlServers.GetByConnectionName(this.listServerB.Text).GetServer().Databases[this.listDatabaseB.Text].ExecuteSql(Global.ApplicationSettings.QueryTimeout, sql, null, null);
					}
					
					//Update Tree
					
					FMain mainForm = Global.MainForm as FMain;
					if (mainForm != null)
					{
						mainForm.UpdateSchema(Global.SqlServers.GetByConnectionName(this.listServerB.Text).GetServer().Databases[this.listDatabaseB.Text]);
					}

					if (MessageBox.Show(this, "The synchronisation has completed would you like to run a compare again to look for missing changes?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						// Calls the Compare handler directly to rebuild the grid against the
						// changed database B.
						buttonCompare_Click(sender, e);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		
		/// <summary>
		/// A new menu is built on each click, so the check marks always reflect the current flag
		/// values.
		/// </summary>
		private void buttonOptions_Click(object sender, System.EventArgs e)
		{
			ContextMenu buttonMenu = new ContextMenu();
			buttonMenu.MenuItems.Add(new MenuItem("Check All", new EventHandler(MenuCheckAll)));
			buttonMenu.MenuItems.Add(new MenuItem("Uncheck All", new EventHandler(MenuUnCheckAll)));
			buttonMenu.MenuItems.Add(new MenuItem("-"));

			MenuItem ignoreKeyNames = new MenuItem("Ignore Key Names", new EventHandler(MenuIgnoreKeyNames));
			ignoreKeyNames.Checked = Ignore_Key_Names;
			buttonMenu.MenuItems.Add(ignoreKeyNames);

			MenuItem runInTransactionMenu = new MenuItem("Run in Transaction", new EventHandler(MenuRunInTransaction));
			runInTransactionMenu.Checked = Run_In_Transaction;
			buttonMenu.MenuItems.Add(runInTransactionMenu);

			MenuItem calculateDependencies = new MenuItem("Calculate Object Dependencies", new EventHandler(MenuCalculateObjectDependencies));
			calculateDependencies.Checked = Calculate_Object_Dependencies;
			buttonMenu.MenuItems.Add(calculateDependencies);
			
			buttonMenu.Show(this, new Point(buttonOptions.Left, buttonOptions.Top + buttonOptions.Height + 2));
		}
		
		/// <summary>
		/// Each toggle only flips its flag. The next Compare or Synchronize picks up the new value.
		/// </summary>
		private void MenuCalculateObjectDependencies(object sender, EventArgs e)
		{
			Calculate_Object_Dependencies = !Calculate_Object_Dependencies;
		}
		
		private void MenuRunInTransaction(object sender, EventArgs e)
		{
			Run_In_Transaction = !Run_In_Transaction;
		}
		
		private void MenuIgnoreKeyNames(object sender, EventArgs e)
		{
			Ignore_Key_Names = !Ignore_Key_Names;
		}

		/// <summary>
		/// Check All and Uncheck All also set Sync on EQUAL rows.
		/// </summary>
		private void MenuCheckAll(object sender, EventArgs e)
		{
	    	foreach (DataRow row in TheDataTable.Rows)
	    	{
	    		row["Sync"] = true;
	    	}
		}

		private void MenuUnCheckAll(object sender, EventArgs e)
		{
	    	foreach (DataRow row in TheDataTable.Rows)
	    	{
	    		row["Sync"] = false;
	    	}
		}

		/// <summary>
		/// The column order here is relied on in three places: AppendToDataTable adds values by
		/// position, FormatGrid maps table column i to grid column i, and the click handler tests
		/// for index 2.
		/// </summary>
		private DataTable GetDefaultDataTable()
		{
			DataTable dt = new DataTable();
			dt.Columns.Add("Sync", typeof(bool));
			dt.Columns.Add("Type", typeof(string));
			dt.Columns.Add("Name", typeof(string));
			dt.Columns.Add("Result", typeof(string));
			dt.Columns.Add("Action", typeof(string));
			dt.Columns.Add("Key", typeof(string));
			dt.Columns.Add("SortKey", typeof(int));
			dt.Columns.Add("ObjectType", typeof(int));
			return dt;
		}

		/// <summary>
		/// Converts one engine result into a grid row. DIFF becomes ALTER, MISSING_A becomes DROP,
		/// MISSING_B becomes CREATE, and EQUAL leaves Action empty. Every new row starts with Sync
		/// true.
		/// </summary>
		private void AppendToDataTable(DatabaseDifference.DatabaseDifferenceObject o)
		{
			string result = string.Empty;
			string action = string.Empty;
			int sortKey = 0;
			switch (o.TheDifference)
			{
				case DatabaseDifference.DIFFERENCE.DIFF:
					result = "DIFFERENT(A)";
					action = "ALTER";
					break;
				case DatabaseDifference.DIFFERENCE.MISSING_A:
					result = "MISSING(A)";
					action = "DROP";
					break;
				case DatabaseDifference.DIFFERENCE.MISSING_B:
					result = "MISSING(B)";
					action = "CREATE";
					break;
				case DatabaseDifference.DIFFERENCE.EQUAL:
					result = "EQUAL";
					break;
			}
			
			// Sort groups: Table 0, View 1, Procedure 2, Function 3, everything else 99. For
			// example, action view sorts after every table, whatever its name.
			switch (o.TheObject.Type)
			{
				case SqlObject.SqlObjectType.Table:
					sortKey = 0;
					break;
				case SqlObject.SqlObjectType.View:
					sortKey = 1;
					break;
				case SqlObject.SqlObjectType.Procedure:
					sortKey = 2;
					break;
				case SqlObject.SqlObjectType.Function:
					sortKey = 3;
					break;
				default:
					sortKey = 99;
					break;
			}
			
			// The values follow GetDefaultDataTable's column order. Key is the lookup into
			// diffEngine.Differences, and ObjectType is the enum read back by TableChanges and
			// TableDrops.
			TheDataTable.Rows.Add( new object[] {true, o.TheObject.TypeName, o.TheObject.GetQualifiedName(o.TheObject.Name), result, action, o.TheObject.Key(), sortKey, o.TheObject.Type});
		}

		private void ClearDataTable()
		{
			TheDataTable.Rows.Clear();
		}
		
		/// <summary>
		/// Styles each column by the name of the data column at the same index. Only Sync is left
		/// editable.
		/// </summary>
		private void FormatGrid(DataTable dt, DataGridView dg, bool readOnly)
		{
			for (int i = 0; i < dg.ColumnCount; i++)
			{
				string p = dt.Columns[i].ColumnName;
				switch (p)
				{
					case "Sync":
						dg.Columns[i].Width = 50;
						dg.Columns[i].ReadOnly = false;
						dg.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
						break;
					case "Type":
						dg.Columns[i].Width = 125;
						dg.Columns[i].ReadOnly = true;
						break;
					case "Name":
						DataGridViewLinkColumn linkColumn = new DataGridViewLinkColumn();
						linkColumn.DataPropertyName = dg.Columns[i].DataPropertyName;
						linkColumn.UseColumnTextForLinkValue = false;
						linkColumn.LinkBehavior = LinkBehavior.AlwaysUnderline;
						// Setting the visited color equal to the normal color keeps clicked links
						// from changing color.
						linkColumn.VisitedLinkColor = linkColumn.LinkColor;
						linkColumn.HeaderText = "Name";
						dg.Columns.RemoveAt(i);
						dg.Columns.Insert(i, linkColumn);
						dg.Columns[i].Width = 260;
						dg.Columns[i].ReadOnly = true;
						break;
					case "Result":
						dg.Columns[i].Width = 78;
						dg.Columns[i].ReadOnly = true;
						dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
						dg.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
						break;
					case "Action":
						dg.Columns[i].Width = 75;
						dg.Columns[i].ReadOnly = true;
						dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
						dg.Columns[i].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
						break;
					//Hidden Columns
					case "ObjectType":
					case "Key":
					case "SortKey":
						dg.Columns[i].Visible = false;
						break;
				}
			} 
		}
	}
}
