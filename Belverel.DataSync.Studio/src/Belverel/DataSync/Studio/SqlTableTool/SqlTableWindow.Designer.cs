namespace Belverel.DataSync.Studio.SqlTableTool
{
    partial class SqlTableWindow
    {
        private System.ComponentModel.IContainer components;
        private ActiproSoftware.UIStudio.Bar.BarManager barManager1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea3;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea1;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea4;
        private ActiproSoftware.UIStudio.Bar.BarDockArea barDockArea2;
        private Belverel.DataSync.Studio.SqlQueryTool.QueryWindow queryWindow1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.UIStudio.Bar.BarComboBoxCommand tableDatabaseTypeBarComboBoxCommand = new ActiproSoftware.UIStudio.Bar.BarComboBoxCommand("Table", "DatabaseType", "Database Type", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand tableScriptCreateTableBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Table", "ScriptCreateTable", "Script Create Table", -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlTableWindow));
            ActiproSoftware.UIStudio.Bar.BarTextBoxCommand tableSchemaBarTextBoxCommand = new ActiproSoftware.UIStudio.Bar.BarTextBoxCommand("Table", "Schema", "Schema", -1);
            ActiproSoftware.UIStudio.Bar.BarTextBoxCommand tableTableBarTextBoxCommand = new ActiproSoftware.UIStudio.Bar.BarTextBoxCommand("Table", "Table", "Table", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand tableLowerCaseColumnNamesBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Table", "LowerCaseColumnNames", "Lowercase column names", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand tableTitleCaseColumnNamesBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Table", "TitleCaseColumnNames", "Titlecase column names", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand tableRemoveSpaceColumnNamesBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Table", "RemoveSpaceColumnNames", "Remove spaces from column names", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand columnMoveUpBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Column", "MoveUp", "Move Up", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand columnMoveDownBarButtonCommand = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Column", "MoveDown", "Move Down", -1);
            ActiproSoftware.UIStudio.Bar.DockableToolBar mainMenuDockableToolBar = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Main Menu");
            ActiproSoftware.UIStudio.Bar.BarComboBoxLink barComboBoxLink1 = new ActiproSoftware.UIStudio.Bar.BarComboBoxLink(tableDatabaseTypeBarComboBoxCommand);
            ActiproSoftware.UIStudio.Bar.BarTextBoxLink barTextBoxLink1 = new ActiproSoftware.UIStudio.Bar.BarTextBoxLink(tableSchemaBarTextBoxCommand);
            ActiproSoftware.UIStudio.Bar.BarTextBoxLink barTextBoxLink2 = new ActiproSoftware.UIStudio.Bar.BarTextBoxLink(tableTableBarTextBoxCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink1 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(tableScriptCreateTableBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink2 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(columnMoveUpBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink3 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(columnMoveDownBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink4 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(tableLowerCaseColumnNamesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink5 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(tableTitleCaseColumnNamesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink6 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(tableRemoveSpaceColumnNamesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarComboBoxLink barComboBoxLink2 = new ActiproSoftware.UIStudio.Bar.BarComboBoxLink(tableDatabaseTypeBarComboBoxCommand);
            ActiproSoftware.UIStudio.Bar.BarTextBoxLink barTextBoxLink3 = new ActiproSoftware.UIStudio.Bar.BarTextBoxLink(tableSchemaBarTextBoxCommand);
            ActiproSoftware.UIStudio.Bar.BarTextBoxLink barTextBoxLink4 = new ActiproSoftware.UIStudio.Bar.BarTextBoxLink(tableTableBarTextBoxCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink7 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(tableScriptCreateTableBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink8 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(columnMoveUpBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink9 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(columnMoveDownBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink10 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(tableLowerCaseColumnNamesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink11 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(tableTitleCaseColumnNamesBarButtonCommand);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink12 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(tableRemoveSpaceColumnNamesBarButtonCommand);
            this.barManager1 = new ActiproSoftware.UIStudio.Bar.BarManager(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.queryWindow1 = new Belverel.DataSync.Studio.SqlQueryTool.QueryWindow();
            this.barDockArea1 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea2 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea3 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea4 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // tableDatabaseTypeBarComboBoxCommand
            // 
            tableDatabaseTypeBarComboBoxCommand.ControlValue = "SQL Server";
            tableDatabaseTypeBarComboBoxCommand.Items.Add("SQL Server");
            tableDatabaseTypeBarComboBoxCommand.Items.Add("PostgreSQL");
            tableDatabaseTypeBarComboBoxCommand.Items.Add("MySQL");
            tableDatabaseTypeBarComboBoxCommand.SelectedIndex = 0;
            tableDatabaseTypeBarComboBoxCommand.Style = ActiproSoftware.UIStudio.Bar.BarComboBoxCommandStyle.DropDownList;
            tableDatabaseTypeBarComboBoxCommand.Text = "Database Type";
            // 
            // tableScriptCreateTableBarButtonCommand
            // 
            tableScriptCreateTableBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("tableScriptCreateTableBarButtonCommand.Image")));
            tableScriptCreateTableBarButtonCommand.Text = "Script Create Table";
            // 
            // tableSchemaBarTextBoxCommand
            // 
            tableSchemaBarTextBoxCommand.Text = "Schema";
            tableSchemaBarTextBoxCommand.ToolTipText = "Schema Name";
            tableSchemaBarTextBoxCommand.Width = 50;
            // 
            // tableTableBarTextBoxCommand
            // 
            tableTableBarTextBoxCommand.Text = "Table";
            tableTableBarTextBoxCommand.ToolTipText = "Table Name";
            // 
            // tableLowerCaseColumnNamesBarButtonCommand
            // 
            tableLowerCaseColumnNamesBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("tableLowerCaseColumnNamesBarButtonCommand.Image")));
            tableLowerCaseColumnNamesBarButtonCommand.Text = "Lowercase column names";
            // 
            // tableTitleCaseColumnNamesBarButtonCommand
            // 
            tableTitleCaseColumnNamesBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("tableTitleCaseColumnNamesBarButtonCommand.Image")));
            tableTitleCaseColumnNamesBarButtonCommand.Text = "Titlecase column names";
            // 
            // tableRemoveSpaceColumnNamesBarButtonCommand
            // 
            tableRemoveSpaceColumnNamesBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("tableRemoveSpaceColumnNamesBarButtonCommand.Image")));
            tableRemoveSpaceColumnNamesBarButtonCommand.Text = "Remove spaces from column names";
            // 
            // columnMoveUpBarButtonCommand
            // 
            columnMoveUpBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("columnMoveUpBarButtonCommand.Image")));
            columnMoveUpBarButtonCommand.Text = "Move Up";
            // 
            // columnMoveDownBarButtonCommand
            // 
            columnMoveDownBarButtonCommand.Image = ((System.Drawing.Image)(resources.GetObject("columnMoveDownBarButtonCommand.Image")));
            columnMoveDownBarButtonCommand.Text = "Move Down";
            // 
            // barManager1
            // 
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
                tableDatabaseTypeBarComboBoxCommand,
                tableScriptCreateTableBarButtonCommand,
                tableSchemaBarTextBoxCommand,
                tableTableBarTextBoxCommand,
                tableLowerCaseColumnNamesBarButtonCommand,
                tableTitleCaseColumnNamesBarButtonCommand,
                tableRemoveSpaceColumnNamesBarButtonCommand,
                columnMoveUpBarButtonCommand,
                columnMoveDownBarButtonCommand});
            mainMenuDockableToolBar.Active = true;
            mainMenuDockableToolBar.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDockHostBottom = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDockHostLeft = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDockHostRight = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDockHostTop = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanDrag = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            barTextBoxLink1.BeginAGroup = true;
            barButtonLink1.BeginAGroup = true;
            barButtonLink1.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink2.BeginAGroup = true;
            barButtonLink2.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink3.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink4.BeginAGroup = true;
            mainMenuDockableToolBar.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barComboBoxLink1,
                barTextBoxLink1,
                barTextBoxLink2,
                barButtonLink1,
                barButtonLink2,
                barButtonLink3,
                barButtonLink4,
                barButtonLink5,
                barButtonLink6});
            barTextBoxLink3.BeginAGroup = true;
            barButtonLink7.BeginAGroup = true;
            barButtonLink7.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink8.BeginAGroup = true;
            barButtonLink8.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink9.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink10.BeginAGroup = true;
            mainMenuDockableToolBar.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
                barComboBoxLink2,
                barTextBoxLink3,
                barTextBoxLink4,
                barButtonLink7,
                barButtonLink8,
                barButtonLink9,
                barButtonLink10,
                barButtonLink11,
                barButtonLink12});
            mainMenuDockableToolBar.DockedRow = 0;
            mainMenuDockableToolBar.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            mainMenuDockableToolBar.RequiresFullRow = true;
            this.barManager1.DockableToolBars.Add(mainMenuDockableToolBar);
            this.barManager1.HostContainerControl = this;
            this.barManager1.CommandClick += new ActiproSoftware.UIStudio.Bar.BarCommandLinkEventHandler(this.barManager1_CommandClick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dataGridView1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.queryWindow1);
            this.splitContainer1.Size = new System.Drawing.Size(727, 390);
            this.splitContainer1.SplitterDistance = 166;
            this.splitContainer1.TabIndex = 1;
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowTemplate.Height = 26;
            this.dataGridView1.Size = new System.Drawing.Size(727, 166);
            this.dataGridView1.TabIndex = 0;
            // 
            // queryWindow1
            // 
            this.queryWindow1.ConnectionString = null;
            this.queryWindow1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.queryWindow1.EndQuoteChar = null;
            this.queryWindow1.Location = new System.Drawing.Point(0, 0);
            this.queryWindow1.Name = "queryWindow1";
            this.queryWindow1.ParameterMarker = null;
            this.queryWindow1.ProviderName = null;
            this.queryWindow1.Size = new System.Drawing.Size(727, 220);
            this.queryWindow1.StartQuoteChar = null;
            this.queryWindow1.TabIndex = 0;
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 25);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 390);
            this.barDockArea1.TabIndex = 2;
            this.barDockArea1.TabStop = false;
            // 
            // barDockArea2
            // 
            this.barDockArea2.BarManager = this.barManager1;
            this.barDockArea2.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockArea2.Location = new System.Drawing.Point(0, 0);
            this.barDockArea2.Name = "barDockArea2";
            this.barDockArea2.Size = new System.Drawing.Size(727, 25);
            this.barDockArea2.TabIndex = 3;
            this.barDockArea2.TabStop = false;
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(727, 25);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 390);
            this.barDockArea3.TabIndex = 4;
            this.barDockArea3.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 415);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(727, 0);
            this.barDockArea4.TabIndex = 5;
            this.barDockArea4.TabStop = false;
            // 
            // SqlTableWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.barDockArea3);
            this.Controls.Add(this.barDockArea1);
            this.Controls.Add(this.barDockArea4);
            this.Controls.Add(this.barDockArea2);
            this.Name = "SqlTableWindow";
            this.Size = new System.Drawing.Size(727, 415);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
