/*
 * Shows a reader's initialization parameters as a two-column grid and returns the edited values.
 * The constructor binds one DataTable to the grid; LoadParameters replaces its rows from the
 * reader, and GetParameters reads them back in row order. The Name column is read-only and rows
 * can't be added or deleted, so only values change between loading and reading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Providers;

/// <summary>
/// A User Control to Edit Reader Initialization Parameters
/// </summary>
internal sealed class DataSourceParametersControl : UserControl
{
    /// <summary>
    /// This control owns the table: it is bound to the grid and disposed in Dispose.
    /// </summary>
    private DataTable dataTable;
    private IContainer components = null;
    protected Label headerLabel;
    private DataGridView dataGridComponentOptions;

    /// <summary>
    /// Constructor
    /// </summary>
    public DataSourceParametersControl()
    {
        this.InitializeComponent();
        this.CreateInitParamsDataTable();
    }

    /// <summary>
    /// Create init params DataTable
    /// </summary>
    private void CreateInitParamsDataTable()
    {
        dataTable = new DataTable();
        dataTable.Columns.Add("Name", typeof(string));
        dataTable.Columns.Add("Value", typeof(string));
        // Binding generates grid columns named after the table columns, and SizeColumns matches
        // them by those names.
        dataGridComponentOptions.DataSource = dataTable;
    }

    /// <summary>
    /// Load the initialization parameters of the reader
    /// </summary>
    /// <param name="reader">The reader to read the parameters from</param>
    public void LoadParameters(Interfaces.IDataSourceReader reader)
    {
        // A SystemException from the reader ends the load silently, keeping any rows added so far
        // and skipping column sizing.
        try
        { 
            // Clearing first stops a second load from appending to the first.
            dataTable.Rows.Clear();
            // Read From the Component
            foreach(ProviderParameter parameter in reader.GetInitializationParameters())
            {
                dataTable.Rows.Add(new object[] { parameter.Name, parameter.Value });
            }

            SizeColumns(dataGridComponentOptions);
        }
        catch (System.SystemException )
        {

        }
    }
    
    /// <summary>
    /// Return The Key / Value Pairs
    /// </summary>
    public List<ProviderParameter> GetParameters()
    {
        List<ProviderParameter> list = new List<ProviderParameter>();
        // Add Parameters To List
        foreach(DataRow row in dataTable.Rows)
        {
            // A null parameter value is stored as DBNull, whose ToString gives an empty string, so
            // it comes back as "" and not null.
            list.Add(new ProviderParameter(row["Name"].ToString(),row["Value"].ToString()));
        }

        return list;
    }

    /// <summary>
    /// Set DataGrid Column Widths
    /// </summary>
    public void SizeColumns(DataGridView gridview)
    {
        // Columns with other names keep their widths.
        for (int i = 0; i < gridview.ColumnCount; i++)
        {
            switch (gridview.Columns[i].Name)
            {
                case "Name": gridview.Columns[i].Width = 90; gridview.Columns[i].ReadOnly = true; break;
                case "Value": gridview.Columns[i].Width = 180; break;
            }
        }
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
            if (dataTable != null)
            {
                dataTable.Dispose();
                // Setting null stops a repeated Dispose from disposing the table again.
                dataTable = null;
            }
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.headerLabel = new Label();
        this.dataGridComponentOptions = new DataGridView();
        ((ISupportInitialize)this.dataGridComponentOptions).BeginInit();
        this.SuspendLayout();
        // 
        // headerLabel
        // 
        this.headerLabel.AutoSize = true;
        this.headerLabel.Location = new Point(12, 12);
        this.headerLabel.Name = StringLookup.o(-85471500);
        this.headerLabel.Size = new Size(120, 13);
        this.headerLabel.TabIndex = 6;
        this.headerLabel.Text = StringLookup.o(-85471541);
        // 
        // dataGridComponentOptions
        // 
        this.dataGridComponentOptions.AllowUserToAddRows = false;
        this.dataGridComponentOptions.AllowUserToDeleteRows = false;
        this.dataGridComponentOptions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.dataGridComponentOptions.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.dataGridComponentOptions.EditMode = DataGridViewEditMode.EditOnEnter;
        this.dataGridComponentOptions.Location = new Point(15, 39);
        this.dataGridComponentOptions.Name = StringLookup.o(-85471574);
        this.dataGridComponentOptions.Size = new Size(332, 261);
        this.dataGridComponentOptions.TabIndex = 2;
        // 
        // DataSourceParametersControl
        // 
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.dataGridComponentOptions);
        this.Controls.Add(this.headerLabel);
        this.Name = StringLookup.o(-85471562);
        this.Size = new Size(366, 321);
        ((ISupportInitialize)this.dataGridComponentOptions).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
