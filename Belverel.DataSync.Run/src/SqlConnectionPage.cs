/*
 * Collects SQL Server connection settings for a wizard and fills the server list in the
 * background. Once the handle exists, two thread-pool jobs read local instances from the registry
 * and query the network, each passing names to AddServerName, which moves to the UI thread and
 * merges them into the combo box. OnSetActive copies every field to the wizard form, then tests
 * the resulting connection string and cancels on a DbException. Navigation shows Next only while
 * the server text is non-empty.
 */
using Microsoft.Data.Sql;
using Microsoft.Win32;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

public sealed class SqlConnectionPage : BaseUserControl
{
	/// <summary>
	/// Static, so it is shared by every page instance while the item list is rebuilt.
	/// </summary>
	private static readonly object SYNC_LOCK = new();

	private IContainer components = null;
	private CheckBox tsc;
	private CheckBox enc;
	protected Label passwordLabel;
	protected TextBox passwordTextBox;
	protected Label userNameLabel;
	protected TextBox userNameTextBox;
	protected RadioButton sqlAuthRadio;
	protected RadioButton windowsAuthRadio;
	protected Label serverLabel;
	protected ComboBox serverComboBox;
	protected Button refreshButton;

	public SqlConnectionPage()
	{
		InitializeComponent();
		UpdateFieldStates();
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		// The lookups start once the handle exists, so AddServerName can marshal to the UI thread.
		RefreshAvailableServers();
	}

	private void RefreshAvailableServers()
	{
		// Both jobs run concurrently, and each adds names as it finds them. Refreshing again
		// merges into the list rather than duplicating names.
		ThreadPool.QueueUserWorkItem(EnumerateRegistryServers);
		ThreadPool.QueueUserWorkItem(EnumerateDatabaseServers);
	}

	public override void OnBeforeNext(CancelEventArgs e)
	{
		base.OnBeforeNext(e);
		if (!DesignMode)
			UpdateSaveNext();
	}

	/// <summary>
	/// The username and password fields are enabled only for SQL authentication. The constructor
	/// calls this once, so the defaults match Windows authentication being checked.
	/// </summary>
	public void UpdateFieldStates()
	{
		if (windowsAuthRadio.Checked)
		{
			userNameLabel.Enabled = false;
			passwordLabel.Enabled = false;
			userNameTextBox.Enabled = false;
			passwordTextBox.Enabled = false;
		}
		else
		{
			userNameLabel.Enabled = true;
			passwordLabel.Enabled = true;
			userNameTextBox.Enabled = true;
			passwordTextBox.Enabled = true;
		}
	}
	private void RadioButtonCheckedChanged(object sender, EventArgs e)
	{
		UpdateFieldStates();
	}
	private void AuthenticationCheckedChanged(object sender, EventArgs e)
	{
		UpdateFieldStates();
	}

	private void EnumerateRegistryServers(object _)
	{
		try
		{
			using RegistryKey localKey = Registry.LocalMachine;
			using RegistryKey instanceKey = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
			// If the key is absent, the null instanceKey throws here, and the catch below ends the
			// lookup with no names added.
			object installedInstances = instanceKey.GetValue("InstalledInstances");
			if (installedInstances is not string[]) return;
			// The default instance is addressed by the machine name alone. A named instance such
			// as SQLEXPRESS on host PC1 becomes PC1\SQLEXPRESS.
			foreach (string instance in (string[])installedInstances)
				if (instance.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase))
					this.AddServerName(System.Environment.MachineName);
				else
					this.AddServerName($@"{System.Environment.MachineName}\{instance}");
		}
		catch (SystemException) { }
	}

	protected void AddServerName(string s)
	{
		// Worker threads re-enter here on the UI thread, and Invoke blocks them until the add is
		// done.
		if (InvokeRequired)
		{
			Invoke(new Action<string>(AddServerName), new object[] { s });
			return;
		}

		lock (SYNC_LOCK)
		{
			// Starts with the new name, then adds each existing item that matches none collected
			// so far (ignoring case), and sorts. Adding "pc1" to ["PC1","SRV"] gives
			// ["pc1","SRV"].
			var items = new ArrayList();
			items.Add(s);
			foreach (string item in serverComboBox.Items)
			{
				var matchFound = false;
				foreach (string existingItem in items)
					if (existingItem.Equals(item, StringComparison.OrdinalIgnoreCase))
					{
						matchFound = true;
						break;
					}
				if (!matchFound) items.Add(item);
			}
			serverComboBox.Items.Clear();
			items.Sort();
			foreach (string item in items)
				serverComboBox.Items.Add(item);
		}
	}

	private void EnumerateDatabaseServers(object _)
	{
		try
		{
			DataTable table = SqlDataSourceEnumerator.Instance.GetDataSources();
			foreach (DataRow row in table.Rows)
			{
				// Rows without a server name are skipped. The instance is appended only when both
				// names are present.
				var ServerName = row["ServerName"] as string;
				var InstanceName = row["InstanceName"] as string;
				if (!string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(InstanceName))
					AddServerName($@"{ServerName}\{InstanceName}");
				else if (!string.IsNullOrEmpty(ServerName))
					AddServerName(ServerName);
			}
		}
		catch (SystemException) { }
	}

	private void RefreshServers_Click(object sender, EventArgs e)
	{
		RefreshAvailableServers();
	}

	public override void OnSetActive(ApplyContext cancelEvent)
	{
		// Server Name
		base.GetWizardForm().SetServerName(serverComboBox.Text);

		// Username
		base.GetWizardForm().SetUserName(userNameTextBox.Text);

		// Password
		base.GetWizardForm().SetPassword(passwordTextBox.Text);

		// Integrated Security
		base.GetWizardForm().SetIntegratedSecurity(windowsAuthRadio.Checked);

		// Encrypt Connection
		base.GetWizardForm().SetEncrypt(enc.Checked);

		// Trust Server Certificate
		base.GetWizardForm().SetTrustServerCertificate(tsc.Checked);

		try
		{
			// Building the schema serves as the connection test. Exceptions other than DbException
			// propagate.
			new DatabaseSchema.SqlSchemaNavigator.SqlSchema(new DatabaseSchema.SqlSchemaNavigator.SqlSchemaSqlClientProvider(base.GetWizardForm().GetConnectionString(), null));
			base.OnSetActive(cancelEvent);
		}
		catch (DbException ex)
		{
			cancelEvent.Cancel = true;
			MessageBox.Show(ex.Message);
		}
	}

	private void SaveNext(object sender, EventArgs e)
	{
		UpdateSaveNext();
	}

	private void UpdateSaveNext()
	{
		if (!string.IsNullOrEmpty(serverComboBox.Text))
			base.ShowPage(PageNavigation.Back | PageNavigation.Next);
		else
			base.ShowPage(PageNavigation.Back | PageNavigation.Cancel);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			components?.Dispose();

		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		tsc = new CheckBox();
		enc = new CheckBox();
		passwordLabel = new Label();
		passwordTextBox = new TextBox();
		userNameLabel = new Label();
		userNameTextBox = new TextBox();
		sqlAuthRadio = new RadioButton();
		windowsAuthRadio = new RadioButton();
		serverLabel = new Label();
		serverComboBox = new ComboBox();
		refreshButton = new Button();
		SuspendLayout();

		tsc.AutoSize = true;
		tsc.Location = new Point(206, 255);
		tsc.Name = ResourceStrings.GetString(-1051509071);
		tsc.Size = new Size(134, 17);
		tsc.TabIndex = 25;
		tsc.Text = ResourceStrings.GetString(-1051509088);
		tsc.UseVisualStyleBackColor = true;
		tsc.Checked = true;

		enc.AutoSize = true;
		enc.Location = new Point(126, 255);
		enc.Name = ResourceStrings.GetString(-1051509055);
		enc.Size = new Size(59, 17);
		enc.TabIndex = 24;
		enc.Text = ResourceStrings.GetString(-1051509005);
		enc.UseVisualStyleBackColor = true;
		enc.Checked = true;

		passwordLabel.AutoSize = true;
		passwordLabel.Location = new Point(160, 216);
		passwordLabel.Name = ResourceStrings.GetString(-1051509010);
		passwordLabel.Size = new Size(56, 13);
		passwordLabel.TabIndex = 28;
		passwordLabel.Text = ResourceStrings.GetString(-1051497307);

		passwordTextBox.Location = new Point(223, 213);
		passwordTextBox.Name = ResourceStrings.GetString(-1051497336);
		passwordTextBox.PasswordChar = '*';
		passwordTextBox.Size = new Size(192, 20);
		passwordTextBox.TabIndex = 22;

		userNameLabel.AutoSize = true;
		userNameLabel.Location = new Point(155, 190);
		userNameLabel.Name = ResourceStrings.GetString(-1051508974);
		userNameLabel.Size = new Size(61, 13);
		userNameLabel.TabIndex = 27;
		userNameLabel.Text = ResourceStrings.GetString(-1051508986);

		userNameTextBox.Location = new Point(223, 187);
		userNameTextBox.Name = ResourceStrings.GetString(-1051508951);
		userNameTextBox.Size = new Size(192, 20);
		userNameTextBox.TabIndex = 21;

		sqlAuthRadio.AutoSize = true;
		sqlAuthRadio.Location = new Point(126, 155);
		sqlAuthRadio.Name = ResourceStrings.GetString(-1051508902);
		sqlAuthRadio.Size = new Size(173, 17);
		sqlAuthRadio.TabIndex = 20;
		sqlAuthRadio.Text = ResourceStrings.GetString(-1051508917);
		sqlAuthRadio.UseVisualStyleBackColor = true;
		sqlAuthRadio.CheckedChanged += AuthenticationCheckedChanged;

		windowsAuthRadio.AutoSize = true;
		windowsAuthRadio.Checked = true;
		windowsAuthRadio.Location = new Point(126, 132);
		windowsAuthRadio.Name = ResourceStrings.GetString(-1051508881);
		windowsAuthRadio.Size = new Size(162, 17);
		windowsAuthRadio.TabIndex = 19;
		windowsAuthRadio.TabStop = true;
		windowsAuthRadio.Text = ResourceStrings.GetString(-1051508848);
		windowsAuthRadio.UseVisualStyleBackColor = true;
		windowsAuthRadio.CheckedChanged += RadioButtonCheckedChanged;

		serverLabel.AutoSize = true;
		serverLabel.Location = new Point(37, 89);
		serverLabel.Name = ResourceStrings.GetString(-1051498871);
		serverLabel.Size = new Size(72, 13);
		serverLabel.TabIndex = 23;
		serverLabel.Text = ResourceStrings.GetString(-1051508813);

		serverComboBox.FormattingEnabled = true;
		serverComboBox.Location = new Point(126, 86);
		serverComboBox.Name = ResourceStrings.GetString(-1051508828);
		serverComboBox.Size = new Size(258, 21);
		serverComboBox.TabIndex = 16;
		serverComboBox.TextChanged += SaveNext;

		refreshButton.BackColor = SystemColors.ButtonFace;
		refreshButton.Location = new Point(390, 84);
		refreshButton.Name = ResourceStrings.GetString(-1051508778);
		refreshButton.Size = new Size(67, 23);
		refreshButton.TabIndex = 17;
		refreshButton.Text = ResourceStrings.GetString(-1051508742);
		refreshButton.UseVisualStyleBackColor = false;
		refreshButton.Click += RefreshServers_Click;

		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		Controls.Add(tsc);
		Controls.Add(enc);
		Controls.Add(passwordLabel);
		Controls.Add(passwordTextBox);
		Controls.Add(userNameLabel);
		Controls.Add(userNameTextBox);
		Controls.Add(sqlAuthRadio);
		Controls.Add(windowsAuthRadio);
		Controls.Add(serverLabel);
		Controls.Add(serverComboBox);
		Controls.Add(refreshButton);
		Name = ResourceStrings.GetString(-1051510470);
		base.SetActive = ResourceStrings.GetString(-1051510492);
		((TitleControl)this).BeforeNext = ResourceStrings.GetString(-1051510408);
		Controls.SetChildIndex(refreshButton, 0);
		Controls.SetChildIndex(serverComboBox, 0);
		Controls.SetChildIndex(serverLabel, 0);
		Controls.SetChildIndex(windowsAuthRadio, 0);
		Controls.SetChildIndex(sqlAuthRadio, 0);
		Controls.SetChildIndex(userNameTextBox, 0);
		Controls.SetChildIndex(userNameLabel, 0);
		Controls.SetChildIndex(passwordTextBox, 0);
		Controls.SetChildIndex(passwordLabel, 0);
		Controls.SetChildIndex(enc, 0);
		Controls.SetChildIndex(tsc, 0);
		ResumeLayout(false);
		PerformLayout();
	}
}
