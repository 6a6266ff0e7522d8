/*
 * Lets the user pick an ADO.NET provider and edit its connection string either as raw text or
 * through a property grid bound to that provider's connection-string builder. The combo box lists
 * one entry for each row returned by GetFactoryClasses. Choosing an entry drops the cached
 * factory, so ShowFormBuilder creates a new one from the combo text. Editing the text rebuilds the
 * grid's builder from it, and editing the grid writes the builder's ConnectionString back into the
 * text box. LoadConnection fills both controls and locks the combo when a factory is supplied.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Belverel.DataSync.Providers.Ado;

internal sealed class ConnectionStringPanel : UserControl
{
    /// <summary>
    /// Cached factory. While it is null, ShowFormBuilder creates one from the combo text and stores
    /// it here.
    /// </summary>
    private AdoDbProviderFactory _factory;
    public ConnectionStringPanel()
    {
        // BindControls runs after InitializeComponent because it hooks events on the controls
        // created there.
        this.InitializeComponent();
        this.BindControls();
    }

    public AdoDbProviderFactory ProviderFactory
    {
        get { return _factory; }
    }

    public void SetProviderFactory(AdoDbProviderFactory factory)
    {
        _factory = factory;
    }

    public void BindControls()
    {
        this.propertyGrid1.LineColor = System.Drawing.Color.WhiteSmoke;
        this.propertyGrid1.PropertyValueChanged += new PropertyValueChangedEventHandler(propertyGrid1_PropertyValueChanged);

        // TextBox event to update grid.
        this.txtConnectionString.TextChanged += new EventHandler(txtConnectionString_TextChanged);
        
        // Assign Events
        this.cboFactory.SelectedIndexChanged += new EventHandler(cboFactory_SelectedIndexChanged);

        // Clearing first means a repeated call rebuilds the list instead of adding the entries a
        // second time.
        this.cboFactory.Items.Clear();

        foreach (DataRow r in AdoDbProviderFactory.GetFactoryClasses().Rows)
        {
            // Each item joins the InvariantName and Name columns with a space, so a row with
            // InvariantName X and Name Y shows as "X Y".
            cboFactory.Items.Add($"{r["InvariantName"]} {r["Name"]}");
        }
    }

    public void LoadConnection(AdoDbProviderFactory factory, string name, string connectionString)
    {
        SetProviderFactory(factory);

        // The name is used only when no factory was passed. An empty name leaves ProviderFactory
        // null, and the combo is then blank.
        if (ProviderFactory == null && !string.IsNullOrEmpty(name))
        {
            SetProviderFactory(new AdoDbProviderFactory(name));
        }

        cboFactory.Text = ProviderFactory?.ProviderName;
        txtConnectionString.Text = connectionString;
        // The combo is enabled only when no factory was passed in, so a factory supplied by the
        // caller cannot be switched here.
        this.cboFactory.Enabled = factory == null;
        ShowFormBuilder();
    }

    public string GetConnectionString()
    {
        // An empty installation id skips the Installation step, so this returns the text as
        // re-emitted by the builder.
        return BuildConnectionString(string.Empty);
    }

    public string BuildConnectionString(string installationId)
    {
        // Uses the cached factory, or a temporary one built from the combo text that is not
        // stored.
        var dataSource = (ProviderFactory ?? new AdoDbProviderFactory(GetProviderName())).CreateConnectionStringBuilder(txtConnectionString.Text);

        // Empty ids and the placeholder text are ignored. For example, id 42 on "Server=a" adds
        // Installation=42, and an existing Installation key is overwritten rather than added
        // twice.
        if (!string.IsNullOrEmpty(installationId) && !installationId.Equals("No Installation Selected", StringComparison.OrdinalIgnoreCase))
        {
            if (dataSource.ContainsKey("Installation"))
            {
                dataSource["Installation"] = installationId;
            } 
            else 
            {
                dataSource.Add("Installation", installationId);
            }
        }

        return dataSource.ToString();
    }

    public string GetProviderName()
    {
        return this.cboFactory.Text;
    }

    private void ShowFormBuilder()
    {
        // With no provider chosen, the grid is emptied and no factory is created.
        if (string.IsNullOrEmpty(cboFactory.Text))
        {
            this.propertyGrid1.SelectedObject = null;
            return;
        }

        // Stores the factory so later text changes reuse it until a new combo selection clears it.
        SetProviderFactory(ProviderFactory ?? new AdoDbProviderFactory(GetProviderName()));

        // A fresh builder is parsed from the text on every call, so the text box stays the single
        // source of the grid's values.
        this.propertyGrid1.SelectedObject = ProviderFactory.CreateConnectionStringBuilder(txtConnectionString.Text);
    }

    private void cboFactory_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Clearing the cache forces ShowFormBuilder to build a factory for the newly selected
        // provider.
        SetProviderFactory(null);
        ShowFormBuilder();
    }

    private void txtConnectionString_TextChanged(object sender, EventArgs e)
    {
        ShowFormBuilder();
    }

    private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
    {
        if (this.propertyGrid1.SelectedObject is System.Data.Common.DbConnectionStringBuilder dbConnectionStringBuilder)
        {
            // Writing the text raises TextChanged, which rebuilds the grid from the string just
            // written.
            txtConnectionString.Text = dbConnectionStringBuilder.ConnectionString;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
        this.txtConnectionString = new System.Windows.Forms.TextBox();
        this.cboFactory = new System.Windows.Forms.ComboBox();
        this.tableLayoutPanel1.SuspendLayout();
        this.SuspendLayout();
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.ColumnCount = 1;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.Controls.Add(this.propertyGrid1, 0, 1);
        this.tableLayoutPanel1.Controls.Add(this.txtConnectionString, 0, 2);
        this.tableLayoutPanel1.Controls.Add(this.cboFactory, 0, 0);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanel1.Name = StringLookup.Get(-85478129);
        this.tableLayoutPanel1.RowCount = 3;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 120F));
        this.tableLayoutPanel1.Size = new System.Drawing.Size(366, 380);
        this.tableLayoutPanel1.TabIndex = 2;
        // 
        // propertyGrid1
        // 
        this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.propertyGrid1.Location = new System.Drawing.Point(3, 29);
        this.propertyGrid1.Name = StringLookup.Get(-85476235);
        this.propertyGrid1.Size = new System.Drawing.Size(360, 228);
        this.propertyGrid1.TabIndex = 2;
        // 
        // txtConnectionString
        // 
        this.txtConnectionString.Dock = System.Windows.Forms.DockStyle.Fill;
        this.txtConnectionString.Font = new System.Drawing.Font(StringLookup.Get(-85502473), 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.txtConnectionString.Location = new System.Drawing.Point(3, 263);
        this.txtConnectionString.Multiline = true;
        this.txtConnectionString.Name = StringLookup.Get(-85502527);
        this.txtConnectionString.Size = new System.Drawing.Size(360, 114);
        this.txtConnectionString.TabIndex = 3;
        // 
        // cboFactory
        // 
        this.cboFactory.Dock = System.Windows.Forms.DockStyle.Top;
        this.cboFactory.FormattingEnabled = true;
        this.cboFactory.Location = new System.Drawing.Point(3, 3);
        this.cboFactory.Name = StringLookup.Get(-85502550);
        this.cboFactory.Size = new System.Drawing.Size(360, 21);
        this.cboFactory.TabIndex = 4;
        // 
        // ConnectionStringPanel
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        this.Controls.Add(this.tableLayoutPanel1);
        this.Name = StringLookup.Get(-85502538);
        this.Size = new System.Drawing.Size(366, 380);
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion

    private IContainer components;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.PropertyGrid propertyGrid1;
    private System.Windows.Forms.TextBox txtConnectionString;
    private System.Windows.Forms.ComboBox cboFactory;
}
