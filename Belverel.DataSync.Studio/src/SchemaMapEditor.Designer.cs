using System.Drawing;

partial class SchemaMapEditor
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    
    /// <summary>
    /// Required for Windows Form Designer support
    /// </summary>
    private void InitializeComponent()
    {
        this.splitter1 = new System.Windows.Forms.SplitContainer();
        this._data_table_grid = new MappingGridControl();
        this._properties = new System.Windows.Forms.PropertyGrid();
        ((System.ComponentModel.ISupportInitialize)(this.splitter1)).BeginInit();
        this.splitter1.Panel1.SuspendLayout();
        this.splitter1.Panel2.SuspendLayout();
        this.splitter1.SuspendLayout();
        this.SuspendLayout();
        // 
        // splitter1
        // 
        this.splitter1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splitter1.Location = new System.Drawing.Point(0, 0);
        this.splitter1.Name = "splitter1";
        this.splitter1.Orientation = System.Windows.Forms.Orientation.Horizontal;
        // 
        // splitter1.Panel1
        // 
        this.splitter1.Panel1.Controls.Add(this._data_table_grid);
        // 
        // splitter1.Panel2
        // 
        this.splitter1.Panel2.Controls.Add(this._properties);
        this.splitter1.Size = new System.Drawing.Size(493, 418);
        this.splitter1.SplitterDistance = 204;
        this.splitter1.TabIndex = 0;
        // 
        // _data_table_grid
        // 
        this._data_table_grid.BackColor = System.Drawing.SystemColors.Window;
        this._data_table_grid.Dock = System.Windows.Forms.DockStyle.Fill;
        this._data_table_grid.Location = new System.Drawing.Point(0, 0);
        this._data_table_grid.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
        this._data_table_grid.Name = "_data_table_grid";
        this._data_table_grid.Size = new System.Drawing.Size(493, 204);
        this._data_table_grid.TabIndex = 0;
        // 
        // _properties
        // 
        this._properties.Dock = System.Windows.Forms.DockStyle.Fill;
        this._properties.HelpVisible = false;
        this._properties.Location = new System.Drawing.Point(0, 0);
        this._properties.Margin = new System.Windows.Forms.Padding(0);
        this._properties.Name = "_properties";
        this._properties.Size = new System.Drawing.Size(493, 210);
        this._properties.TabIndex = 0;
        this._properties.ToolbarVisible = false;
        // 
        // DataMapView
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.splitter1);
        this.Name = "DataMapView";
        this.Size = new System.Drawing.Size(493, 418);
        this.splitter1.Panel1.ResumeLayout(false);
        this.splitter1.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.splitter1)).EndInit();
        this.splitter1.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    private System.Windows.Forms.SplitContainer splitter1;
    private System.Windows.Forms.PropertyGrid _properties;
    private MappingGridControl _data_table_grid;
}
