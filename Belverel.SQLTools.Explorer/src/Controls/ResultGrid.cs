/*
 * Hosts a data grid with an export tool strip above it and a five-panel status bar below it, and
 * writes the grid's DataTable to Excel, CSV, XML DataSet or SQL script files. A tool strip
 * button's Tag holds a MenuActionCommand; ButtonHandler passes it to MenuActionHandler, which
 * casts the grid's DataSource to a DataTable and calls the matching Export method. Each export
 * first asks for a file name with a SaveFileDialog. The Excel, CSV and SQL exports then run their
 * writer on a thread-pool thread while a modal progress form is shown, and rethrow any writer
 * exception through EndInvoke. The XML export writes on the calling thread. The constructor must
 * run InitializeComponent before SetupToolBar, because the buttons take their images from
 * imageList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using DotNetMagic.Controls;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MySql;
using Belverel.SQLTools.MsAccess;
using Belverel.SQLTools.Explorer;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// A ResultGrid.
    /// </summary>
    public class ResultGrid : StdControl
    {
        #region Private Fields

        /// <summary>
        /// Created in the constructor after InitializeComponent, so it is null while
        /// InitializeComponent runs; ResultGrid_Resize checks for this.
        /// </summary>
        private ToolStrip toolControl1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel1;
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.StatusBarPanel statusBarPanel2;
        private System.Windows.Forms.StatusBarPanel statusBarPanel3;
        /// <summary>
        /// Added to the status bar fourth, so it is Panels[3] and shows the row count.
        /// </summary>
        private System.Windows.Forms.StatusBarPanel statusBarPanel5;
        /// <summary>
        /// Added last, so it is Panels[4]; its Spring auto-size makes it take the width the other
        /// panels leave.
        /// </summary>
        private System.Windows.Forms.StatusBarPanel statusBarPanel4;
        
        private StdDataGrid2 dataGrid;
        private ImageList imageList;
        
        /// <summary>
        /// Owns imageList, which is created with this container, so disposing the container in
        /// Dispose also disposes the image list.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        /// <summary>
        /// Grid reference.
        /// </summary>
        public StdDataGrid2 DataGrid
        {
            get { return this.dataGrid; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultGrid"/> class.
        /// </summary>
        /// <param name="fullName">A Full Name.</param>
        public ResultGrid(string fullName)
            : base(fullName)
        {
            // Builds the grid, image list and status bar, which all the calls below need.
            this.InitializeComponent();

            // Sets the status panels from their designer placeholder texts to "0 rows.", "Server:
            // " and "Database: ". The user panel keeps its placeholder text until SetUserName is
            // called.
            this.SetRowCount(0);
            this.SetServerName(string.Empty);
            this.SetDatabaseName(string.Empty);

            // Routes grid data errors to a message box instead of letting the grid raise them.
            this.DataGrid.DataError += new DataGridViewDataErrorEventHandler(this.DataGrid_DataError);
            this.dataGrid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;

            // Added to Controls after the status bar and grid, and placed at y 0 with a height of
            // 25. ResultGrid_Resize uses that same 25 pixels as its offset.
            this.toolControl1 = new ToolStrip();
            this.toolControl1.Location = new System.Drawing.Point(0, 0);
            this.toolControl1.Name = "toolControl1";
            this.toolControl1.Size = new System.Drawing.Size(808, 25);
            this.toolControl1.TabIndex = 9;
            this.toolControl1.RenderMode = ToolStripRenderMode.Professional;
            this.toolControl1.Font = Global.DefaultFont;

            this.Controls.Add(this.toolControl1);
            // Must follow both InitializeComponent (for imageList) and the creation of
            // toolControl1 (the buttons are added to it).
            this.SetupToolBar();

            this.dataGrid.Font = Global.DefaultFont;
            this.statusBar.Font = Global.DefaultFont;
        }

        #region Event Handlers

        /// <summary>
        /// Called when [data error].
        /// </summary>
        /// <param name="sender">A Sender.</param>
        /// <param name="e">A Event Args.</param>
        private void DataGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Setting ThrowException to false keeps the grid from raising the exception itself, so
            // the error is reported only by the message box below.
            e.ThrowException = false;
            e.Cancel = false;
            MessageBox.Show(this, e.Exception.Message, Global.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public override void Close()
        {
            // Removes the export buttons before the base close runs.
            if (this.toolControl1 != null)
                this.toolControl1.Items.Clear();
            base.Close();
        }

        /// <summary>
        /// Setups the tool bar.
        /// </summary>
        protected virtual void SetupToolBar()
        {
            // Clearing first means a derived override that calls this method again does not add a
            // second copy of each button.
            this.toolControl1.Items.Clear();

            // Each ImageIndex value is cast to an image list index and paired with the
            // MenuActionCommand of the same name. Both enums list their members in the same order,
            // so for example Csv is image 1 and command Csv.
            this.toolControl1.Items.Add(
                this.CreateButtonCommand("Export Excel", (Int32)ImageIndex.Excel, MenuActionCommand.Excel, "Export Excel"));
            this.toolControl1.Items.Add(
                this.CreateButtonCommand("Export Csv", (Int32)ImageIndex.Csv, MenuActionCommand.Csv, "Export Csv"));
            this.toolControl1.Items.Add(
                this.CreateButtonCommand("Export Xml Dataset", (Int32)ImageIndex.Xml, MenuActionCommand.Xml, "Export Xml Dataset"));
            this.toolControl1.Items.Add(
                this.CreateButtonCommand("Export SQL Script", (Int32)ImageIndex.Script, MenuActionCommand.Script, "Export SQL Script"));

        }    

        /// <summary>
        /// Finds the button.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>A ToolBarButton.</returns>
        private ToolStripButton FindButton(MenuActionCommand command)
        {
            // Searches only this control's own tool strip.
            return FindButton(toolControl1, command);
        }

        /// <summary>
        /// Finds the button.
        /// </summary>
        /// <param name="menu">A Menu.</param>
        /// <param name="command">The command.</param>
        /// <returns>A ToolBarButton.</returns>
        private ToolStripButton FindButton(ToolStrip menu, MenuActionCommand command)
        {
            // A null strip or item collection gives null instead of an exception.
            if ((menu != null) && (menu.Items != null))
            {
                // Returns the first ToolStripButton whose Tag equals the command. Separators and
                // other item types are skipped, as are buttons without a Tag.
                foreach (ToolStripItem buttonDefinition in menu.Items)
                {
                    if (buttonDefinition is ToolStripButton)
                    {
                        // The Tag is unboxed as MenuActionCommand, so every tagged button on the
                        // strip is expected to carry that enum.
                        if ((buttonDefinition.Tag != null) && ((MenuActionCommand)buttonDefinition.Tag == command))
                            return (buttonDefinition as ToolStripButton);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the button command.
        /// </summary>
        /// <param name="name">A Name.</param>
        /// <param name="imageIndex">The image index.</param>
        /// <param name="command">The command.</param>
        /// <param name="toolTip">The tool tip.</param>
        /// <returns>A ToolBarButton.</returns>
        private ToolStripButton CreateButtonCommand(string name, Int32 imageIndex, MenuActionCommand command, string toolTip)
        {
            // Same as the three-argument overload, and also sets the hover tool tip.
            var button = this.CreateButtonCommand(name, imageIndex, command);
            button.ToolTipText = toolTip;
            return button;
        }

        /// <summary>
        /// Creates the button command.
        /// </summary>
        /// <param name="name">A Name.</param>
        /// <param name="imageIndex">The image index.</param>
        /// <param name="command">The command.</param>
        /// <returns>A ToolBarButton.</returns>
        private ToolStripButton CreateButtonCommand(string name, Int32 imageIndex, MenuActionCommand command)
        {
            // The image index must be below the image list count; InitializeComponent makes sure
            // the list holds at least four images. The command goes into Tag, which ButtonHandler
            // reads back on click.
            return new ToolStripButton(name, this.imageList.Images[imageIndex], this.ButtonHandler) { Tag = command };
        }

        #endregion

        #region Menu Handling

        /// <summary>
        /// Called when [menu item click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void MenuHandler(object sender, EventArgs e)
        {
            // Ignores senders that are not menu items. The item's text is passed as the name
            // argument.
            var menuItem = (sender as ToolStripMenuItem);
            if (menuItem != null)
            {
                // Tag is unboxed, so the menu item must carry a MenuActionCommand.
                this.MenuActionHandler((MenuActionCommand)menuItem.Tag, menuItem.Text);            
            }
        }

        /// <summary>
        /// Called when [button click].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void ButtonHandler(object sender, EventArgs e)
        {
            // Buttons pass only their command, and the name then defaults to an empty string.
            var button = (sender as ToolStripButton);
            if (button != null)
            {
                this.MenuActionHandler((MenuActionCommand)button.Tag);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the row count.
        /// </summary>
        /// <param name="rows">The rows.</param>
        public void SetRowCount(Int32 rows)
        {
            // Panels[3] is statusBarPanel5, not statusBarPanel4, because of the order used in
            // AddRange; for example, 120 shows "120 rows.".
            this.statusBar.Panels[3].Text = string.Format("{0} rows.", rows);
        }

        /// <summary>
        /// Sets the name of the server.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        public void SetServerName(string serverName)
        {
            // Panels[0] is statusBarPanel1.
            this.statusBar.Panels[0].Text = string.Format("Server: {0}", serverName);
        }

        /// <summary>
        /// Sets the name of the database.
        /// </summary>
        /// <param name="database">The database.</param>
        public void SetDatabaseName(string database)
        {
            // Panels[1] is statusBarPanel2.
            this.statusBar.Panels[1].Text = string.Format("Database: {0}", database);
        }

        /// <summary>
        /// Sets the name of the user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        public void SetUserName(string userName)
        {
            // Panels[2] is statusBarPanel3.
            this.statusBar.Panels[2].Text = string.Format("User: {0}", userName);
        }

        /// <summary>
        /// Sizes the grid.
        /// </summary>
        public void SizeGrid()
        {
            // Runs the same layout as a real resize, so callers can refit the grid without
            // changing the control's size.
            this.ResultGrid_Resize(this, EventArgs.Empty);
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Menus the action handler.
        /// </summary>
        /// <param name="action">Indicates the act.</param>
        protected virtual void MenuActionHandler(MenuActionCommand action)
        {
            // Delegates to the two-argument overload with an empty name; the export cases do not
            // use the name.
            this.MenuActionHandler(action, string.Empty);
        }

        /// <summary>
        /// Menus the action handler.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="name">A Name.</param>
        protected virtual void MenuActionHandler(MenuActionCommand action, string name)
        {
            // The wait cursor stays through the save dialog and the whole export, and the finally
            // block always restores it.
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // Every export reads the same DataSource. If it is null, the cast gives null and
                // the first member access on the table throws. If it is not a DataTable, the cast
                // itself throws. Either way the catch below turns the exception into an error
                // message.
                switch (action)
                {

                    case MenuActionCommand.Excel:
                        this.ExportExcel((DataTable)this.DataGrid.DataSource);
                        break;
                    case MenuActionCommand.Csv:
                        this.ExportCsv((DataTable)this.DataGrid.DataSource);
                        break;
                    case MenuActionCommand.Xml:
                        this.ExportXmlDataset((DataTable)this.DataGrid.DataSource);
                        break;
                    case MenuActionCommand.Script:
                        this.ExportSql((DataTable)this.DataGrid.DataSource);
                        break;
                    default:
                        // Reached only by an action that has no case above; all four current
                        // commands have one.
                        MessageBox.Show(this, "TODO: " + action.ToString(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                }

            }
            catch (Exception Ex)
            {
                // Exceptions rethrown by the export methods, including worker exceptions that come
                // back through EndInvoke, end here as a message box, so none escapes the click
                // handler.
                MessageBox.Show(this, Ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The grid is disposed explicitly and the field set to null. The check avoids
                // disposing it a second time if it is already disposed.
                if (!this.dataGrid.IsDisposed)
                {
                    this.dataGrid.Dispose();
                    this.dataGrid = null;
                }
                // components is created in InitializeComponent, so this check only matters if
                // construction failed before that point.
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }



        #endregion
        #region Enumerations

        /// <summary>
        /// Image Index Enumeration.
        /// </summary>
        protected enum ImageIndex
        {
            /// <summary>
            /// Positions must match the images in imageList: Excel 0, Csv 1, Xml 2, Script 3.
            /// </summary>
            Excel,
            Csv,
            Xml,
            Script
        }

        /// <summary>
        /// Menu Action Command enumeration.
        /// </summary>
        protected enum MenuActionCommand
        {
            /// <summary>
            /// Kept in the same order as ImageIndex so that SetupToolBar can pair the two by name.
            /// </summary>
            Excel,
            Csv,
            Xml,
            Script
        }

        #endregion
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResultGrid));
            this.dataGrid = new StdDataGrid2();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel4 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel5 = new System.Windows.Forms.StatusBarPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel5)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGrid
            // 
            this.dataGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGrid.Location = new System.Drawing.Point(8, 32);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.Size = new System.Drawing.Size(488, 296);
            this.dataGrid.TabIndex = 0;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            // The export icons are not part of the source: blank images stand in for them.
            while (this.imageList.Images.Count < 4) this.imageList.Images.Add(new System.Drawing.Bitmap(16, 16));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "");
            this.imageList.Images.SetKeyName(3, "");
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 330);
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel1,
            this.statusBarPanel2,
            this.statusBarPanel3,
            this.statusBarPanel5,
            this.statusBarPanel4});
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = new System.Drawing.Size(576, 22);
            this.statusBar.SizingGrip = false;
            this.statusBar.TabIndex = 0;
            // 
            // statusBarPanel1
            // 
            this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.statusBarPanel1.Name = "statusBarPanel1";
            this.statusBarPanel1.Text = "statusBarPanel1";
            this.statusBarPanel1.Width = 94;
            // 
            // statusBarPanel2
            // 
            this.statusBarPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.statusBarPanel2.Name = "statusBarPanel2";
            this.statusBarPanel2.Text = "statusBarPanel2";
            this.statusBarPanel2.Width = 94;
            // 
            // statusBarPanel3
            // 
            this.statusBarPanel3.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.statusBarPanel3.Name = "statusBarPanel3";
            this.statusBarPanel3.Text = "statusBarPanel3";
            this.statusBarPanel3.Width = 94;
            // 
            // statusBarPanel4
            // 
            this.statusBarPanel4.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanel4.Name = "statusBarPanel4";
            this.statusBarPanel4.Width = 194;
            // 
            // statusBarPanel5
            // 
            this.statusBarPanel5.Name = "statusBarPanel5";
            this.statusBarPanel5.Text = "statusBarPanel5";
            // 
            // ResultGrid
            // 
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.dataGrid);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ResultGrid";
            this.Size = new System.Drawing.Size(576, 352);
            this.Resize += new System.EventHandler(this.ResultGrid_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel5)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Lays out the grid between the tool strip and the status bar. The grid's designer
        /// location and size are overwritten here.
        /// </summary>
        private void ResultGrid_Resize(object sender, EventArgs e)
        {
            // toolControl1 is null only before the constructor creates it; in that case the grid
            // starts at the top.
            if (this.toolControl1 != null)
            {
                this.dataGrid.Location = new System.Drawing.Point(0, 25);
                // The grid height is the control height minus the 25-pixel tool strip minus the
                // status bar. For example, 352 - 25 - 22 gives 305.
                this.dataGrid.Size = new System.Drawing.Size(this.Width, this.Height - 25 - this.statusBar.Height);
            }
            else
            {
                // Without a tool strip, only the status bar height is taken away.
                this.dataGrid.Location = new System.Drawing.Point(0, 0);
                this.dataGrid.Size = new System.Drawing.Size(this.Width, this.Height - this.statusBar.Height);
            }
        }
        #endregion
        #region Delegates

        /// <summary>
        /// Thread delegate.
        /// </summary>
        /// <param name="dt">A DataTable.</param>
        /// <param name="fileName">A File Name.</param>
        /// <param name="fProgress">A Progress Bar.</param>
        private delegate void ThreadExportDelegate(DataTable dt, string fileName, IProgressUpdate fProgress);

        /// <summary>
        /// Thread delegate.
        /// </summary>
        /// <param name="dt">A DataTable.</param>
        /// <param name="mySql">if set to <c>true</c> [my sql].</param>
        /// <param name="msAccess">if set to <c>true</c> [ms access].</param>
        /// <param name="fileName">A File Name.</param>
        /// <param name="fProgress">A Progress Bar.</param>
        private delegate void ThreadExportToSQLDelegate(DataTable dt, bool mySql, bool msAccess, string fileName, IProgressUpdate fProgress);

        #endregion

        /// <summary>
        /// Exports the excel.
        /// </summary>
        /// <param name="dt">The dt.</param>
        public virtual void ExportExcel(DataTable dt)
        {
            // The catch below only rethrows, so errors go on to MenuActionHandler.
            try
            {
                using (var dlg = new SaveFileDialog())
                {
                    dlg.CheckPathExists = true;
                    // Suggests the table name as the file name, for example "Orders.xlsx".
                    dlg.FileName = string.Format("{0}.xlsx", dt.TableName);
                    dlg.Filter = "Excel Documents (*.xlsx)|*.xlsx";
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        var fileName = dlg.FileName;

                        // Any existing file at the chosen path is deleted before the worker
                        // starts, so the helper writes a new file.
                        if (System.IO.File.Exists(dlg.FileName))
                            System.IO.File.Delete(dlg.FileName);

                        var fProgress = new FExportProgress("Export to Excel");
                        var del = new ThreadExportDelegate(this.ThreadExportExcel);
                        // The export runs on a thread-pool thread through the delegate's
                        // BeginInvoke. EndInvoke is called after the progress form closes, so an
                        // exception on the worker reaches this method. The worker always calls
                        // Completed in its finally, whether or not writing succeeded.
                        var ar = del.BeginInvoke(dt, fileName, fProgress, null, null);
                        try
                        {
                            // The modal form blocks this method until it closes. Exceptions from
                            // ShowDialog are ignored so that EndInvoke below still runs.
                            fProgress.ShowDialog(this);
                        }
                        catch { }
                        // Waits for the worker to finish and rethrows its exception, so the file
                        // is only opened after a successful export.
                        del.EndInvoke(ar);

                        try
                        {
                            // Opens the new file with the program the shell associates with .xlsx.
                            // Failing to open it is ignored, because the export itself has already
                            // succeeded.
                            System.Diagnostics.Process.Start(dlg.FileName);
                        }
                        catch { }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Exports the excel.
        /// </summary>
        /// <param name="dt">The dt.</param>
        /// <param name="fileName">The file name.</param>
        /// <param name="fProgress">The f progress.</param>
        private void ThreadExportExcel(DataTable dt, string fileName, IProgressUpdate fProgress)
        {
            try
            {
                // Progress is reported against the table's row count, starting at zero.
                fProgress.Progress(0, dt.Rows.Count, 0);
                var excel = new ExcelHelper2();
                // The progress object is passed on so the helper can report progress while it
                // writes the workbook.
                excel.CreateExcelFile(fileName, dt, fProgress);
                // Reports the full row count once the helper returns.
                fProgress.Progress(0, dt.Rows.Count, dt.Rows.Count);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the progress form is always told the work has
                // ended.
                if (fProgress != null)
                    fProgress.Completed();
            }
        }

        /// <summary>
        /// Exports to Csv.
        /// </summary>
        /// <param name="dt">The dt.</param>
        public virtual void ExportCsv(DataTable dt)
        {
            try
            {
                using (var dlg = new SaveFileDialog())
                {
                    dlg.CheckPathExists = true;
                    // Suggests the table name as the file name, for example "Orders.csv".
                    dlg.FileName = string.Format("{0}.csv", dt.TableName);
                    dlg.Filter = "Csv Documents (*.csv)|*.csv";

                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        var fileName = dlg.FileName;
                        // Same worker, progress form and EndInvoke pattern as ExportExcel. No file
                        // is deleted first and nothing is opened afterwards; File.CreateText in
                        // the worker overwrites any existing file.
                        var fProgress = new FExportProgress("Export to Csv");
                        var del = new ThreadExportDelegate(this.ThreadExportToCsv);
                        var ar = del.BeginInvoke(dt, fileName, fProgress, null, null);
                        try
                        {
                            fProgress.ShowDialog(this);
                        }
                        catch { }
                        // Rethrows a write failure from the worker, for MenuActionHandler to
                        // report.
                        del.EndInvoke(ar);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Exports to Csv.
        /// </summary>
        /// <param name="dt">A Datatable.</param>
        /// <param name="fileName">A File Name.</param>
        /// <param name="fProgress">A Progress Bar.</param>
        private void ThreadExportToCsv(DataTable dt, string fileName, IProgressUpdate fProgress)
        {
            try
            {
                // File.CreateText replaces any existing file and writes UTF-8.
                using (var sw = System.IO.File.CreateText(fileName))
                {
                    fProgress.Progress(0, dt.Rows.Count, 0);

                    // row starts at 1 and goes up before each data row, so after a row is written,
                    // row - 1 is the number of data rows written so far.
                    Int32 row = 1;
                    Int32 col = 1;

                    // Writes the header line: column names separated by commas, with no quoting.
                    foreach (DataColumn column in dt.Columns)
                    {
                        sw.Write(column.ColumnName);
                        // col is compared before it is incremented, so with 3 columns a comma
                        // follows columns 1 and 2 but not column 3.
                        if (col++ < dt.Columns.Count)
                            sw.Write(",");
                    }
                    sw.Write("\r\n");

                    foreach (DataRow dataRow in dt.Rows)
                    {
                        row++;
                        col = 1;
                        foreach (DataColumn column in dt.Columns)
                        {
                            // The format is chosen by the column's .NET type name in lower case,
                            // for example "string", "datetime" or "byte[]".
                            switch (column.DataType.Name.ToLower())
                            {
                                case "string":
                                    // Text is always quoted, and each embedded quote is doubled:
                                    // a"b becomes "a""b". A DBNull value converts to an empty
                                    // string, so it is written as "".
                                    sw.Write(string.Format("\"{0}\"", Convert.ToString(dataRow[column.ColumnName]).Replace("\"", "\"\"")));
                                    break;
                                case "datetime":
                                    // The application's date-time format is inserted into the
                                    // format string, so a setting of yyyy-MM-dd gives
                                    // "{0:yyyy-MM-dd}" wrapped in quotes.
                                    sw.Write(string.Format("\"{0:" + Global.ApplicationSettings.DateTimeFormat + "}\"", dataRow[column.ColumnName]));
                                    break;
                                case "byte[]":
                                    // Binary columns write no value, but the separator below is
                                    // still written, so the column still takes a field position.
                                    break;
                                // Numbers keep '.' as the decimal separator, so a decimal comma
                                // never splits a value into two fields.
                                default:
                                    sw.Write(Convert.ToString(dataRow[column.ColumnName], System.Globalization.CultureInfo.InvariantCulture));
                                    break;
                            }

                            // Separators follow the same rule as in the header line, so every line
                            // has the same number of fields.
                            if (col++ < dt.Columns.Count)
                                sw.Write(",");
                        }
                        sw.Write("\r\n");

                        // Reports the number of rows written so far after each row.
                        fProgress.Progress(0, row - 1, row - 1);
                    }

                    sw.Close();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Always signals completion, even if opening or writing the file failed.
                if (fProgress != null)
                    fProgress.Completed();
            }
        }

        /// <summary>
        /// Exports to an Xml DataSet.
        /// </summary>
        /// <param name="dt">A Datatable.</param>
        public virtual void ExportXmlDataset(DataTable dt)
        {
            try
            {
                using (var dlg = new SaveFileDialog())
                {
                    dlg.CheckPathExists = true;
                    // Suggests the table name as the file name, for example "Orders.xml".
                    dlg.FileName = string.Format("{0}.xml", dt.TableName);
                    dlg.Filter = "Xml Documents (*.xml)|*.xml";

                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        // A second dialog lets the user change the table name stored in the XML.
                        // It starts with the current table name.
                        using (var fTable = new FTableNew())
                        {
                            fTable.Title = "Choose Dataset Table Name";
                            fTable.TableName = dt.TableName;

                            if (fTable.ShowDialog(this) == DialogResult.OK)
                            {
                                // Unlike the other exports, this one runs on the calling thread,
                                // and progress is reported in steps out of a maximum of 3.
                                using (var fProgress = new FExportProgress("Export to Xml DataSet"))
                                {
                                    fProgress.UpdateProgress(0, 3, 0);

                                    // A copy is added because a DataTable can belong to only one
                                    // DataSet. The copy also means the renaming below does not
                                    // affect the table bound to the grid.
                                    var Ds = new DataSet { Tables = { dt.Copy() } };
                                    Ds.Tables[0].TableName = fTable.TableName;

                                    fProgress.UpdateProgress(1);

                                    // WriteSchema stores the table's schema with the rows, so
                                    // column types are kept when the file is read back into a
                                    // DataSet.
                                    Ds.WriteXml(dlg.FileName, XmlWriteMode.WriteSchema);

                                    fProgress.UpdateProgress(3);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Exports to Sql Script.
        /// </summary>
        /// <param name="dt">A Datatable.</param>
        public virtual void ExportSql(DataTable dt)
        {
            // The script dialect comes from the type of the table's DataSet. A table with no
            // DataSet, or with any other DataSet type, gives false for both, and the
            // bracket-quoted TRUNCATE and identity handling are used.
            var mySql = dt.DataSet is MySqlClientDataSet;
            var msAccess = dt.DataSet is OleDbClientDataSet;
            try
            {
                using (var dlg = new SaveFileDialog())
                {
                    dlg.CheckPathExists = true;
                    // Suggests the table name as the file name, for example "Orders.sql".
                    dlg.FileName = string.Format("{0}.sql", dt.TableName);
                    dlg.Filter = "Sql Documents (*.sql)|*.sql";

                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        var fileName = dlg.FileName;
                        var fProgress = new FExportProgress("Export to SQL");

                        var del = new ThreadExportToSQLDelegate(this.ThreadExportToSQL);
                        // The dialect flags are worked out here, before the thread starts, and
                        // passed in as arguments.
                        var ar = del.BeginInvoke(dt, mySql, msAccess, fileName, fProgress, null, null);

                        try
                        {
                            fProgress.ShowDialog(this);
                        }
                        catch { }
                        // Rethrows a write failure from the worker before the user is asked
                        // whether to open the file.
                        del.EndInvoke(ar);

                        // FindForm returns null when the control is not on a form; in that case
                        // the question below is not asked.
                        var mainForm = (FMain)this.FindForm();
                        if ((mainForm != null) && (MessageBox.Show(this, "Would you like to Open the Script File? \n\nWarning If the file is large it could take some time to open.",
                            Global.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                        {
                            // The script is opened through the main form's own OpenFile method,
                            // not through the shell.
                            mainForm.OpenFile(dlg.FileName);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Exports to Sql Script.
        /// </summary>
        /// <param name="dt">A Datatable.</param>
        /// <param name="mySql">if set to <c>true</c> [my sql].</param>
        /// <param name="msAccess">if set to <c>true</c> [ms access].</param>
        /// <param name="fileName">A File Name.</param>
        /// <param name="fProgress">A Progress Bar.</param>
        private void ThreadExportToSQL(DataTable dt, bool mySql, bool msAccess, string fileName, IProgressUpdate fProgress)
        {
            try
            {
                // Progress is reported against the table's row count, starting at zero.
                fProgress.Progress(0, dt.Rows.Count, 0);

                using (var sw = System.IO.File.CreateText(fileName))
                {
                    Int32 row = 1;
                    Int32 col = 1;

                    // Each dialect starts by emptying the target table: TRUNCATE with backtick
                    // quoting, DELETE * FROM with brackets, or TRUNCATE with brackets. Table and
                    // column names are written as they are, without escaping.
                    if (mySql)
                        sw.Write(string.Format("TRUNCATE TABLE `{0}`\r\n", dt.TableName));
                    else if (msAccess)
                        sw.Write(string.Format("DELETE * FROM [{0}]\r\n", dt.TableName));
                    else
                        sw.Write(string.Format("TRUNCATE TABLE [{0}]\r\n", dt.TableName));
                    // Every script separates its opening statement from the rest with a GO line.
                    sw.Write("GO\r\n");
                    
                    // The bracket-quoted dialect with an auto-increment column reseeds the
                    // identity to 1 and enables IDENTITY_INSERT, so that the exported key values
                    // can be inserted.
                    if ((!mySql) && (!msAccess) && (this.HasAutoIncrement(dt)))
                    {
                        sw.Write(string.Format("DBCC CHECKIDENT ('[{0}]', RESEED, 1)\r\n", dt.TableName));
                        sw.Write("GO\r\n");
                        sw.Write(string.Format("SET IDENTITY_INSERT [{0}] ON\r\n", dt.TableName));
                        sw.Write("GO\r\n");
                    }

                    // Writes one INSERT per row, naming every column explicitly in table column
                    // order.
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        row++;
                        col = 1;

                        if (mySql)
                            sw.Write(string.Format("INSERT INTO `{0}` ( ", dt.TableName));
                        else
                            sw.Write(string.Format("INSERT INTO [{0}] ( ", dt.TableName));

                        foreach (DataColumn column in dt.Columns)
                        {
                            if (mySql)
                                sw.Write(string.Format("`{0}`", column.ColumnName));
                            else
                                sw.Write(string.Format("[{0}]", column.ColumnName));
                            
                            // Separator rule as in the CSV export: ", " after every column except
                            // the last.
                            if (col++ < dt.Columns.Count)
                                sw.Write(", ");
                        }
                        sw.Write(" ) VALUES( ");
                        col = 1;

                        foreach (DataColumn column in dt.Columns)
                        {
                            // Database nulls become the NULL literal, whatever the column type.
                            if (dataRow[column.ColumnName] == DBNull.Value)
                            {
                                sw.Write("NULL");
                            }
                            else
                            {
                                switch (column.DataType.Name.ToLower())
                                {
                                    case "boolean":
                                        // Booleans are written as 1 or 0.
                                        sw.Write(string.Format("{0}", Convert.ToInt32(dataRow[column.ColumnName])));
                                        break;
                                    case "byte[]":
                                        // Binary data becomes a hex literal, two upper-case digits
                                        // per byte: {10, 255} gives 0x0AFF, and an empty array
                                        // gives 0x.
                                        sw.Write("0x");
                                        var arr = (byte[])dataRow[column.ColumnName];
                                        for (var i = 0; i < arr.Length; i++)
                                        {
                                            var b = arr[i];
                                            sw.Write(string.Format("{0:X2}", b));
                                        }
                                        break;
                                    case "guid":
                                        // Guids are written as quoted text.
                                        sw.Write(string.Format("'{0}'", Convert.ToString(dataRow[column.ColumnName])));
                                        break;
                                    case "string":
                                        // Single quotes are doubled first. CRLF is replaced before
                                        // a lone LF so that a CRLF pair is not turned into a CR
                                        // followed by CHAR(10). For example, a, CRLF, b becomes
                                        // 'a' + CHAR(13) + CHAR(10) + 'b'. A lone CR stays in the
                                        // text as it is.
                                        sw.Write(string.Format("'{0}'", Convert.ToString(dataRow[column.ColumnName])
                                            .Replace("'", "''")
                                            .Replace("\r\n", "' + CHAR(13) + CHAR(10) + '")
                                            .Replace("\n", "' + CHAR(10) + '")));
                                        break;
                                    case "datetime":
                                        // Dates use the same application format as the CSV export,
                                        // but in single quotes.
                                        sw.Write(string.Format("'{0:" + Global.ApplicationSettings.DateTimeFormat + "}'", dataRow[column.ColumnName]));
                                        break;
                                    // All other types are written with their invariant-culture
                                    // text, without quotes.
                                    default:
                                        sw.Write(Convert.ToString(dataRow[column.ColumnName], System.Globalization.CultureInfo.InvariantCulture));
                                        break;
                                }
                            }

                            // Value separators follow the column-list rule, so each value sits in
                            // the same position as its column name.
                            if (col++ < dt.Columns.Count)
                                sw.Write(", ");
                        }

                        sw.Write(")\r\n");

                        // Only the MySQL and Access dialects get a GO after each INSERT. The
                        // bracket-quoted dialect writes its inserts as one batch.
                        if (mySql || msAccess)
                            sw.Write("GO\r\n");

                        // Reports the number of rows written so far after each row.
                        fProgress.Progress(0, row - 1, row - 1);
                    }

                    // Ends the inserts with a GO and turns IDENTITY_INSERT off again, matching the
                    // block before the row loop.
                    if ((!mySql) && (!msAccess) && (this.HasAutoIncrement(dt)))
                    {
                        sw.Write("GO\r\n");
                        sw.Write(string.Format("SET IDENTITY_INSERT [{0}] OFF\r\n", dt.TableName));
                        sw.Write("GO\r\n");
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Always signals completion, even if writing failed.
                if (fProgress != null)
                    fProgress.Completed();
            }
        }

        /// <summary>
        /// Refreshes the view.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void RefreshGrid(object sender, EventArgs e)
        {
            // Returns at once. The refresh runs later: a thread-pool thread marshals it back to
            // the UI thread.
            ThreadPool.QueueUserWorkItem(this.RefreshGridQueued);
        }

        private void RefreshGridQueued(object data)
        {
            // Invoke runs the refresh on the control's UI thread and blocks this pool thread until
            // it finishes.
            this.Invoke(new MethodInvoker(RefreshGridUI));
        }

        /// <summary>
        /// Refreshing the CurrencyManager for the grid's DataSource and DataMember makes the bound
        /// grid reload its rows from the source.
        /// </summary>
        private void RefreshGridUI()
        {
            ((CurrencyManager)this.BindingContext[this.DataGrid.DataSource, this.DataGrid.DataMember]).Refresh();
        }

        /// <summary>
        /// True when any column of the table is auto-increment; used to decide whether the SQL
        /// script writes the identity reseed and insert statements.
        /// </summary>
        private bool HasAutoIncrement(DataTable dt)
        {
            foreach (DataColumn column in dt.Columns)
            {
                if (column.AutoIncrement)
                    return true;
            }
            return false;
        }

    }
}
