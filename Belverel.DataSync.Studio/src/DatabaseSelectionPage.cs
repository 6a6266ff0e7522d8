/*
 * Lists the databases reachable through the wizard's connection string and lets the user pick one
 * and edit the connection string. Each activation rebuilds the list, and changes to the selection
 * or the text re-evaluate which page buttons are shown. Back and Next both write the choices to
 * the wizard and call ApplySettings.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;

internal sealed class DatabaseSelectionPage : ChildFormBase
{
    /// <summary>
    /// Rebuilt on each activation from the wizard's connection string; only the database names are
    /// read from it.
    /// </summary>
    private SqlSchema _schema;
    private System.ComponentModel.IContainer components;
    private Label databaseLabel;
    private ComboBox databaseComboBox;
    private Label connectionStringLabel;
    private TextBox connectionStringTextBox;

    public DatabaseSelectionPage()
    {
        InitializeComponent();
    }

    public override void RaiseSetActive(CancelEventArgs e)
    {
        base.RaiseSetActive(e);
        if (!this.DesignMode)
        {
            UpdatePageButtons();
            // The database list is reloaded from the wizard's connection each time the page
            // becomes active, replacing any earlier choice.
            _schema = new SqlSchema(new SqlSchemaSqlClientProvider(base.GetParentWizard().ConnectionString, null));
            databaseComboBox.Items.Clear();
            // The combo box holds plain names, so the selected text is what the wizard later
            // receives as DatabaseName.
            foreach (SqlDatabase database in _schema.Databases)
            {
                databaseComboBox.Items.Add(database.Name);
            }
            // Selecting the first database raises SelectedIndexChanged, which refreshes the page
            // buttons.
            if (databaseComboBox.Items.Count > 0)
            {
                databaseComboBox.SelectedIndex = 0;
            }
        }
    }

    void databaseComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdatePageButtons();
    }

    void UpdatePageButtons()
    {
        // Next is offered only with a chosen database and a non-empty connection string.
        if (databaseComboBox.SelectedIndex != -1 && !string.IsNullOrEmpty(connectionStringTextBox.Text))
        {
            SetPageButtons(FormCloseReason.BackAndNext);
            return;
        }
        // If the server reports no databases, SelectedIndex stays -1 and only Back is offered,
        // whatever the connection text holds.
        SetPageButtons(FormCloseReason.BackOnly);
    }

    void connectionStringTextBox_TextChanged(object sender, EventArgs e)
    {
        UpdatePageButtons();
    }

    /// <summary>
    /// The choices are written back to the wizard and applied before moving back, so they survive
    /// leaving the page.
    /// </summary>
    public override void RaiseBeforeBack(CancelEventArgs e)
    {
        // Because the list is drop-down only, Text is the selected name, or empty when nothing is
        // selected.
        base.GetParentWizard().DatabaseName = databaseComboBox.Text;
        base.GetParentWizard().ConnectionString = connectionStringTextBox.Text;
        base.GetParentWizard().ApplySettings();
        base.RaiseBeforeBack(e);
    }

    public override void RaiseWizardNext(ConnectionSettings e)
    {
        // Next on this page finishes the wizard.
        base.GetParentWizard().DatabaseName = databaseComboBox.Text;
        base.GetParentWizard().ConnectionString = connectionStringTextBox.Text;
        // Settings are applied before the finish is raised, so the finish handling sees the new
        // database and connection string.
        base.GetParentWizard().ApplySettings();
        base.RaiseWizardFinish(e);
    }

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
        this.databaseLabel = new Label();
        this.databaseComboBox = new ComboBox();
        this.connectionStringLabel = new Label();
        this.connectionStringTextBox = new TextBox();
        this.SuspendLayout();
        // 
        // databaseLabel
        // 
        this.databaseLabel.AutoSize = true;
        this.databaseLabel.Location = new System.Drawing.Point(36, 86);
        this.databaseLabel.Name = "databaseLabel";
        this.databaseLabel.Size = new System.Drawing.Size(56, 13);
        this.databaseLabel.TabIndex = 1;
        this.databaseLabel.Text = "Database:";
        // 
        // databaseComboBox
        // 
        this.databaseComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        this.databaseComboBox.FormattingEnabled = true;
        this.databaseComboBox.Location = new System.Drawing.Point(39, 112);
        this.databaseComboBox.Name = "databaseComboBox";
        this.databaseComboBox.Size = new System.Drawing.Size(362, 21);
        this.databaseComboBox.TabIndex = 2;
        this.databaseComboBox.SelectedIndexChanged += new EventHandler(this.databaseComboBox_SelectedIndexChanged);
        // 
        // connectionStringLabel
        // 
        this.connectionStringLabel.AutoSize = true;
        this.connectionStringLabel.Location = new System.Drawing.Point(36, 152);
        this.connectionStringLabel.Name = "connectionStringLabel";
        this.connectionStringLabel.Size = new System.Drawing.Size(68, 13);
        this.connectionStringLabel.TabIndex = 3;
        this.connectionStringLabel.Text = "Connection:";
        // 
        // connectionStringTextBox
        // 
        this.connectionStringTextBox.Location = new System.Drawing.Point(39, 179);
        this.connectionStringTextBox.Name = "connectionStringTextBox";
        this.connectionStringTextBox.Size = new System.Drawing.Size(362, 20);
        this.connectionStringTextBox.TabIndex = 4;
        this.connectionStringTextBox.TextChanged += new EventHandler(this.connectionStringTextBox_TextChanged);
        // 
        // DatabaseSelectionPage
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.connectionStringLabel);
        this.Controls.Add(this.connectionStringTextBox);
        this.Controls.Add(this.databaseLabel);
        this.Controls.Add(this.databaseComboBox);
        this.Name = "DatabaseSelectionPage";
        this.WizardNext = "Select the Database to use.";
        this.SetActive = "Select Database";
        this.Controls.SetChildIndex(this.databaseComboBox, 0);
        this.Controls.SetChildIndex(this.databaseLabel, 0);
        this.Controls.SetChildIndex(this.connectionStringTextBox, 0);
        this.Controls.SetChildIndex(this.connectionStringLabel, 0);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
