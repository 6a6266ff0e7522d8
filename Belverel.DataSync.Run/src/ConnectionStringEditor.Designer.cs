using System;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
internal sealed partial class ConnectionStringEditor
{
    private IContainer components = null;
    private TableLayoutPanel tableLayoutPanel1;
    private PropertyGrid propertyGrid1;
    private TextBox textBoxText;

    public ConnectionStringEditor()
    {
        InitializeComponent();
        init();
    }


    public string GetConnectionText()
    {
        return textBoxText.Text;
    }


    public void SetConnectionText(string value)
    {
        textBoxText.Text = value;
    }

    #region Private Methods

    private void init()
    {
        propertyGrid1.LineColor = Color.WhiteSmoke;
        propertyGrid1.PropertyValueChanged += this.propertyGrid1_PropertyValueChanged;
        textBoxText.TextChanged += this.textBoxText_TextChanged;
    }

    public void LoadConnectionString(DbConnectionStringBuilder builder)
    {
        if (builder != null)
        {
            propertyGrid1.SelectedObject = builder;
            textBoxText.Text = builder.ConnectionString;
        }
    }

    private void textBoxText_TextChanged(object sender, EventArgs e)
    {
        var builder = propertyGrid1.SelectedObject as DbConnectionStringBuilder;

        if (builder != null)
        {
            try
            {
                builder.ConnectionString = textBoxText.Text;
            }
            catch (ArgumentException)
            {
                // Text is not yet a complete connection string; keep the builder as it is.
            }
        }
    }

    private void propertyGrid1_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
    {
        var builder = propertyGrid1.SelectedObject as DbConnectionStringBuilder;

        if (builder != null)
        {
            textBoxText.Text = builder.ConnectionString;
        }
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.tableLayoutPanel1 = new TableLayoutPanel();
        this.propertyGrid1 = new PropertyGrid();
        this.textBoxText = new TextBox();
        this.tableLayoutPanel1.SuspendLayout();
        this.SuspendLayout();
        this.tableLayoutPanel1.ColumnCount = 1;
        this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
        this.tableLayoutPanel1.Controls.Add(this.propertyGrid1, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.textBoxText, 0, 1);
        this.tableLayoutPanel1.Dock = DockStyle.Fill;
        this.tableLayoutPanel1.Location = new Point(0, 0);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 2;
        this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 120F));
        this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
        this.tableLayoutPanel1.Size = new Size(411, 301);
        this.tableLayoutPanel1.TabIndex = 3;
        this.propertyGrid1.Dock = DockStyle.Fill;
        this.propertyGrid1.Location = new Point(3, 3);
        this.propertyGrid1.Name = "propertyGrid1";
        this.propertyGrid1.Size = new Size(405, 175);
        this.propertyGrid1.TabIndex = 2;
        this.textBoxText.Dock = DockStyle.Fill;
        this.textBoxText.Font = new Font("Consolas", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
        this.textBoxText.Location = new Point(3, 184);
        this.textBoxText.Multiline = true;
        this.textBoxText.Name = "textBoxText";
        this.textBoxText.Size = new Size(405, 114);
        this.textBoxText.TabIndex = 3;
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(411, 301);
        this.Controls.Add(this.tableLayoutPanel1);
        this.Name = "ConnectionStringEditor";
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        this.ResumeLayout(false);
    }
}
