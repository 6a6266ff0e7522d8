/*
 * A wizard page that gathers a server name, an authentication choice and encryption options, fills
 * its controls from the wizard settings, and checks a connection before moving on. OnBeforeNext
 * loads the saved source values into the controls, sets which credential fields are enabled,
 * starts server discovery and updates navigation. Two thread-pool workers find server names, one
 * from a registry value and one from network enumeration, and both feed AddServerName, which moves
 * the work to the UI thread and merges each name into the combo box. OnSetActive writes the
 * control values into the target settings and builds a SqlSchema as a connection test, cancelling
 * on a DbException.
 */
using DatabaseSchema.SqlSchemaNavigator;
using Microsoft.Win32;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

public sealed class ConnectionPage : BaseUserControl {
    private System.ComponentModel.IContainer components = null;
    private CheckBox trustServerCertificateCheckBox;
    private CheckBox encryptCheckBox;
    protected Label PasswordLabel;
    protected TextBox PasswordBox;
    protected Label UserNameLabel;
    protected TextBox UserNameBox;
    protected RadioButton WindowsAuthRadio;
    protected RadioButton SqlAuthRadio;
    protected Label ServerLabel;
    protected ComboBox ServerComboBox;
    protected Button RefreshButton;
    public ConnectionPage() {
        InitializeComponent();
    }
    /// <summary>
    /// Static, so one lock is shared by every page instance; it serializes the clear-and-rebuild of
    /// the combo box items in AddServerName.
    /// </summary>
    private static readonly object dataSourceLock = new object();
    /// <summary>
    /// Runs only outside the designer. A null settings object skips loading but still refreshes
    /// enablement, discovery and navigation; empty saved strings leave the existing text in place.
    /// </summary>
    public override void OnBeforeNext(System.ComponentModel.CancelEventArgs e) {
        base.OnBeforeNext(e);
        if (!DesignMode) {
            SchemaSyncSettings connection = base.GetWizardForm();
            if (connection != null) {
                if (!string.IsNullOrEmpty(connection.GetSourceServer())) {
                    ServerComboBox.Text = connection.GetSourceServer();
                }

                if (!string.IsNullOrEmpty(connection.GetSourceUserId())) {
                    UserNameBox.Text = connection.GetSourceUserId();
                }

                if (!string.IsNullOrEmpty(connection.GetSourcePassword())) {
                    PasswordBox.Text = connection.GetSourcePassword();
                }

                // Both radios are set explicitly, so integrated security true checks SqlAuthRadio
                // and clears WindowsAuthRadio.
                SqlAuthRadio.Checked = connection.GetSourceIntegratedSecurity();
                WindowsAuthRadio.Checked = !connection.GetSourceIntegratedSecurity();
                encryptCheckBox.Checked = connection.GetSourceEncrypt();
                trustServerCertificateCheckBox.Checked = connection.GetSourceTrustServerCertificate();
            }

            // Enablement runs after the radios are loaded so it follows the loaded choice;
            // UpdateState then reads the server text just filled in.
            UpdateCredentialFieldsState();
            UpdateDataSourceList();
            UpdateState();
        }
    }

    /// <summary>
    /// The two work items have no ordering, so names arrive in any order. Each Refresh click queues
    /// another pair, and AddServerName drops the repeated names.
    /// </summary>
    private void UpdateDataSourceList() {
        ThreadPool.QueueUserWorkItem(UpdateLocalDataSources);
        ThreadPool.QueueUserWorkItem(UpdateSqlAnywhereDataSources);
    }

    /// <summary>
    /// Both radio handlers call this, so toggling either radio refreshes the fields. User name and
    /// password are disabled while SqlAuthRadio is checked and enabled otherwise.
    /// </summary>
    public void UpdateCredentialFieldsState() {
        if (SqlAuthRadio.Checked) {
            UserNameLabel.Enabled = false;
            PasswordLabel.Enabled = false;
            UserNameBox.Enabled = false;
            PasswordBox.Enabled = false;
            return;
        }

        UserNameLabel.Enabled = true;
        PasswordLabel.Enabled = true;
        UserNameBox.Enabled = true;
        PasswordBox.Enabled = true;
    }

    private void WindowsCredentialsCb_CheckedChanged(object sender, EventArgs e) {
        UpdateCredentialFieldsState();
    }

    private void OnAuthOptionChanged(object sender, EventArgs e) {
        UpdateCredentialFieldsState();
    }

    /// <summary>
    /// Only a string-array value is used. An entry equal to the ResourceStrings match adds the bare
    /// machine name; any other entry is formatted with the machine name. A missing key makes
    /// OpenSubKey return null, and the resulting SystemException is swallowed.
    /// </summary>
    private void UpdateLocalDataSources(object ignore) {
        try {
            object sqlSeversValue = Registry.LocalMachine.OpenSubKey(ResourceStrings.GetString(-1051509198)).GetValue(ResourceStrings.GetString(-1051509184));
            if (sqlSeversValue is string[] sqlInstances) {
                foreach (string instance in sqlInstances) {
                    if (instance.Equals(ResourceStrings.GetString(-1051509141), StringComparison.OrdinalIgnoreCase))
                        AddServerName(Environment.MachineName);
                    else
                        AddServerName(string.Format(ResourceStrings.GetString(-1051497393), Environment.MachineName, instance));

                }
            }
        }
        catch (SystemException) { }
    }

    /// <summary>
    /// From a worker thread, Invoke re-runs this on the UI thread and blocks until it finishes. The
    /// new name goes first, then existing items are kept unless they match a collected entry
    /// ignoring case. Example: items {"alpha","Beta"} plus "BETA" gives ["BETA","alpha"], sorted to
    /// ["alpha","BETA"].
    /// </summary>
    protected void AddServerName(string Name) {
        if (InvokeRequired) {
            Invoke(new Action<string>(AddServerName), Name);
            return;
        }

        lock (dataSourceLock) {
            ArrayList items = new ArrayList();
            items.Add(Name);
            foreach (string item in ServerComboBox.Items) {
                bool Exists = false;
                foreach (string o in items) {
                    if (item.Equals(o, StringComparison.OrdinalIgnoreCase)) {
                        Exists = true;
                        break;
                    }
                }

                if (!Exists)
                    items.Add(item);
            }

            ServerComboBox.Items.Clear();
            items.Sort();
            foreach (string item in items) {
                ServerComboBox.Items.Add(item);
            }
        }
    }

    /// <summary>
    /// Rows with both a name and an instance use the same format as local entries; rows with only a
    /// name are added bare; rows without a name are skipped. Enumeration failures are swallowed.
    /// </summary>
    private void UpdateSqlAnywhereDataSources(object ignore) {
        try {
            Microsoft.Data.Sql.SqlDataSourceEnumerator instance = Microsoft.Data.Sql.SqlDataSourceEnumerator.Instance;
            DataTable dataSources = instance.GetDataSources();
            foreach (DataRow row in dataSources.Rows) {
                string Name = row[ResourceStrings.GetString(-1051509091)] as string;
                string Instance = row[ResourceStrings.GetString(-1051509108)] as string;

                if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Instance))
                    AddServerName(string.Format(ResourceStrings.GetString(-1051497393), Name, Instance));
                else if (!String.IsNullOrEmpty(Name))
                    AddServerName(Name);
            }
        }
        catch (SystemException) { }
    }

    private void RefreshListBtn_Click(object sender, EventArgs e) {
        UpdateDataSourceList();
    }

    /// <summary>
    /// A DbException cancels navigation and shows its message, so base.OnSetActive runs only after
    /// a successful connection test; other exception types propagate.
    /// </summary>
    public override void OnSetActive(ApplyContext e) {
        base.GetWizardForm().SetTargetServer(ServerComboBox.Text);
        base.GetWizardForm().SetTargetUserId(UserNameBox.Text);
        base.GetWizardForm().SetTargetPassword(PasswordBox.Text);
        // SqlAuthRadio's state becomes the integrated-security flag, the same mapping OnBeforeNext
        // reads back.
        base.GetWizardForm().SetTargetIntegratedSecurity(SqlAuthRadio.Checked);
        base.GetWizardForm().SetTargetEncrypt(encryptCheckBox.Checked);
        base.GetWizardForm().SetTargetTrustServerCertificate(trustServerCertificateCheckBox.Checked);
        try {
            new SqlSchema(new SqlSchemaSqlClientProvider(base.GetWizardForm().GetTargetConnectionString(), null));
            base.OnSetActive(e);
        }
        catch (DbException ex) {
            e.Cancel = true;
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Handles both SelectedIndexChanged and TextChanged on the server combo box.
    /// </summary>
    private void InstanceCbox_TextChanged(object sender, EventArgs e) {
        UpdateState();
    }

    /// <summary>
    /// Navigation allows Done only when the server text is non-empty.
    /// </summary>
    private void UpdateState() {
        if (!string.IsNullOrEmpty(ServerComboBox.Text))
            ShowPage(PageNavigation.Done);
        else
            ShowPage(PageNavigation.None);
    }

    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Both encryption checkboxes and SqlAuthRadio start checked. Every event handler is wired
    /// here, and the control names come from ResourceStrings.
    /// </summary>
    private void InitializeComponent() {
		this.trustServerCertificateCheckBox = new CheckBox();
		this.encryptCheckBox = new CheckBox();
		this.PasswordLabel = new Label();
		this.PasswordBox = new TextBox();
		this.UserNameLabel = new Label();
		this.UserNameBox = new TextBox();
		this.WindowsAuthRadio = new RadioButton();
		this.SqlAuthRadio = new RadioButton();
		this.ServerLabel = new Label();
		this.ServerComboBox = new ComboBox();
		this.RefreshButton = new Button();
		this.SuspendLayout();
		// 
		// trustServerCertificateCheckBox
		// 
		this.trustServerCertificateCheckBox.AutoSize = true;
		this.trustServerCertificateCheckBox.Location = new System.Drawing.Point(203, 257);
		this.trustServerCertificateCheckBox.Name = ResourceStrings.GetString(-1051509071);
		this.trustServerCertificateCheckBox.Size = new System.Drawing.Size(134, 17);
		this.trustServerCertificateCheckBox.TabIndex = 37;
		this.trustServerCertificateCheckBox.Text = ResourceStrings.GetString(-1051509088);
		this.trustServerCertificateCheckBox.UseVisualStyleBackColor = true;
		this.trustServerCertificateCheckBox.Checked = true;
		// 
		// encryptCheckBox
		// 
		this.encryptCheckBox.AutoSize = true;
		this.encryptCheckBox.Location = new System.Drawing.Point(123, 257);
		this.encryptCheckBox.Name = ResourceStrings.GetString(-1051509055);
		this.encryptCheckBox.Size = new System.Drawing.Size(59, 17);
		this.encryptCheckBox.TabIndex = 36;
		this.encryptCheckBox.Text = ResourceStrings.GetString(-1051509005);
		this.encryptCheckBox.UseVisualStyleBackColor = true;
		this.encryptCheckBox.Checked = true;
		// 
		// PasswordLabel
		// 
		this.PasswordLabel.AutoSize = true;
		this.PasswordLabel.Location = new System.Drawing.Point(157, 218);
		this.PasswordLabel.Name = ResourceStrings.GetString(-1051509010);
		this.PasswordLabel.Size = new System.Drawing.Size(56, 13);
		this.PasswordLabel.TabIndex = 39;
		this.PasswordLabel.Text = ResourceStrings.GetString(-1051497307);
		// 
		// PasswordBox
		// 
		this.PasswordBox.Location = new System.Drawing.Point(220, 215);
		this.PasswordBox.Name = ResourceStrings.GetString(-1051497336);
		this.PasswordBox.PasswordChar = '*';
		this.PasswordBox.Size = new System.Drawing.Size(192, 20);
		this.PasswordBox.TabIndex = 34;
		// 
		// UserNameLabel
		// 
		this.UserNameLabel.AutoSize = true;
		this.UserNameLabel.Location = new System.Drawing.Point(152, 192);
		this.UserNameLabel.Name = ResourceStrings.GetString(-1051508974);
		this.UserNameLabel.Size = new System.Drawing.Size(61, 13);
		this.UserNameLabel.TabIndex = 38;
		this.UserNameLabel.Text = ResourceStrings.GetString(-1051508986);
		// 
		// UserNameBox
		// 
		this.UserNameBox.Location = new System.Drawing.Point(220, 189);
		this.UserNameBox.Name = ResourceStrings.GetString(-1051508951);
		this.UserNameBox.Size = new System.Drawing.Size(192, 20);
		this.UserNameBox.TabIndex = 33;
		// 
		// WindowsAuthRadio
		// 
		this.WindowsAuthRadio.AutoSize = true;
		this.WindowsAuthRadio.Location = new System.Drawing.Point(123, 157);
		this.WindowsAuthRadio.Name = ResourceStrings.GetString(-1051508902);
		this.WindowsAuthRadio.Size = new System.Drawing.Size(173, 17);
		this.WindowsAuthRadio.TabIndex = 32;
		this.WindowsAuthRadio.Text = ResourceStrings.GetString(-1051508917);
		this.WindowsAuthRadio.UseVisualStyleBackColor = true;
		this.WindowsAuthRadio.CheckedChanged += new EventHandler(WindowsCredentialsCb_CheckedChanged);
		// 
		// SqlAuthRadio
		// 
		this.SqlAuthRadio.AutoSize = true;
		this.SqlAuthRadio.Checked = true;
		this.SqlAuthRadio.Location = new System.Drawing.Point(123, 134);
		this.SqlAuthRadio.Name = ResourceStrings.GetString(-1051508881);
		this.SqlAuthRadio.Size = new System.Drawing.Size(162, 17);
		this.SqlAuthRadio.TabIndex = 31;
		this.SqlAuthRadio.TabStop = true;
		this.SqlAuthRadio.Text = ResourceStrings.GetString(-1051508848);
		this.SqlAuthRadio.UseVisualStyleBackColor = true;
		this.SqlAuthRadio.CheckedChanged += new EventHandler(OnAuthOptionChanged);
		// 
		// ServerLabel
		// 
		this.ServerLabel.AutoSize = true;
		this.ServerLabel.Location = new System.Drawing.Point(34, 91);
		this.ServerLabel.Name = ResourceStrings.GetString(-1051498871);
		this.ServerLabel.Size = new System.Drawing.Size(72, 13);
		this.ServerLabel.TabIndex = 35;
		this.ServerLabel.Text = ResourceStrings.GetString(-1051508813);
		// 
		// ServerComboBox
		// 
		this.ServerComboBox.FormattingEnabled = true;
		this.ServerComboBox.Location = new System.Drawing.Point(123, 88);
		this.ServerComboBox.Name = ResourceStrings.GetString(-1051508828);
		this.ServerComboBox.Size = new System.Drawing.Size(258, 21);
		this.ServerComboBox.TabIndex = 29;
		this.ServerComboBox.SelectedIndexChanged += new EventHandler(InstanceCbox_TextChanged);
		this.ServerComboBox.TextChanged += new EventHandler(InstanceCbox_TextChanged);
		// 
		// RefreshButton
		// 
		this.RefreshButton.BackColor = System.Drawing.SystemColors.ButtonFace;
		this.RefreshButton.Location = new System.Drawing.Point(387, 86);
		this.RefreshButton.Name = ResourceStrings.GetString(-1051508778);
		this.RefreshButton.Size = new System.Drawing.Size(67, 23);
		this.RefreshButton.TabIndex = 30;
		this.RefreshButton.Text = ResourceStrings.GetString(-1051508742);
		this.RefreshButton.UseVisualStyleBackColor = false;
		this.RefreshButton.Click += new EventHandler(RefreshListBtn_Click);
		// 
		// ConnectionPage
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.trustServerCertificateCheckBox);
		this.Controls.Add(this.encryptCheckBox);
		this.Controls.Add(this.PasswordLabel);
		this.Controls.Add(this.PasswordBox);
		this.Controls.Add(this.UserNameLabel);
		this.Controls.Add(this.UserNameBox);
		this.Controls.Add(this.WindowsAuthRadio);
		this.Controls.Add(this.SqlAuthRadio);
		this.Controls.Add(this.ServerLabel);
		this.Controls.Add(this.ServerComboBox);
		this.Controls.Add(this.RefreshButton);
		this.Name = ResourceStrings.GetString(-1051508760);
		base.SetActive = ResourceStrings.GetString(-1051510768);
		((TitleControl)this).BeforeNext = ResourceStrings.GetString(-1051510741);
		this.Controls.SetChildIndex(this.RefreshButton, 0);
		this.Controls.SetChildIndex(this.ServerComboBox, 0);
		this.Controls.SetChildIndex(this.ServerLabel, 0);
		this.Controls.SetChildIndex(this.SqlAuthRadio, 0);
		this.Controls.SetChildIndex(this.WindowsAuthRadio, 0);
		this.Controls.SetChildIndex(this.UserNameBox, 0);
		this.Controls.SetChildIndex(this.UserNameLabel, 0);
		this.Controls.SetChildIndex(this.PasswordBox, 0);
		this.Controls.SetChildIndex(this.PasswordLabel, 0);
		this.Controls.SetChildIndex(this.encryptCheckBox, 0);
		this.Controls.SetChildIndex(this.trustServerCertificateCheckBox, 0);
		this.ResumeLayout(false);
		this.PerformLayout();
    }
}
