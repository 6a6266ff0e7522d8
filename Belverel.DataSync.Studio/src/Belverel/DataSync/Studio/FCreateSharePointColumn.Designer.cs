namespace Belverel.DataSync.Studio
{
	internal class FCreateSharePointColumn : global::System.Windows.Forms.Form
	{
		public string Connection
		{
			get
			{
				return this.listConnections.Text;
			}
		}

		public string SharePointSite
		{
			get
			{
				return this.textSite.Text;
			}
		}

		public string ListName
		{
			get
			{
				return this.listName.Text;
			}
		}

		public string ColumnName
		{
			get
			{
				return this.textColumnName.Text;
			}
		}

		public string DataTypeName
		{
			get
			{
				return this.listDataType.Text;
			}
		}

		public bool Hidden
		{
			get
			{
				return this.checkHidden.Checked;
			}
		}

		public bool AllowNull
		{
			get
			{
				return this.checkAllowNull.Checked;
			}
		}

		public FCreateSharePointColumn()
		{
			this.InitializeComponent();
			this.Setup();
		}

		public FCreateSharePointColumn(global::System.Collections.Generic.IEnumerable<ConnectionRegistryItem> connections, global::System.Func<FCreateSharePointColumn, global::System.Collections.Generic.IList<string>> callback)
		{
			this.InitializeComponent();
			this.Setup();
			this.listName.Items.Clear();
			this.listConnections.Items.Clear();
			this.listConnections.Items.Add("[Not Set]");
			foreach (ConnectionRegistryItem connectionRegistryItem in connections)
			{
				if (connectionRegistryItem.DataType == "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010" || connectionRegistryItem.DataType == "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline")
				{
					this.listConnections.Items.Add(connectionRegistryItem.Key);
				}
			}
			if (this.listConnections.Items.Count > 0)
			{
				this.listConnections.SelectedIndex = 0;
			}
			this.listDataType.Items.Add(typeof(int).FullName);
			this.listDataType.Items.Add(typeof(long).FullName);
			this.listDataType.Items.Add(typeof(string).FullName);
            this.listDataType.Items.Add(typeof(global::System.DateTime).FullName);
            this.listDataType.Items.Add(typeof(Date).FullName);
            this.listDataType.Items.Add(typeof(float).FullName);
			this.listDataType.Items.Add(typeof(double).FullName);
			this.listDataType.Items.Add(typeof(decimal).FullName);
			this.listDataType.Items.Add(typeof(bool).FullName);
			this.listDataType.Items.Add(typeof(global::System.Guid).FullName);
			this.listDataType.SelectedIndex = 2;
			this.textColumnName.TextChanged += delegate(object sender, global::System.EventArgs e)
			{
				this.ValidateForm();
			};
			this.listConnections.SelectedIndexChanged += delegate(object sender, global::System.EventArgs e)
			{
				this.listName.Items.Clear();
				foreach (ConnectionRegistryItem connection in connections)
				{
					if (connection.Key.Equals(this.listConnections.Text, global::System.StringComparison.OrdinalIgnoreCase))
					{
						foreach (global::Belverel.DataSync.Providers.ProviderParameter providerParameter in connection.Parameters)
						{
							if (providerParameter.Name.Equals("SharePointUrl", global::System.StringComparison.OrdinalIgnoreCase))
							{
								this.textSite.Text = providerParameter.Value;
								break;
							}
						}
						break;
					}
				}
				this.ValidateForm();
			};
			this.textSite.TextChanged += delegate(object sender, global::System.EventArgs e)
			{
				this.listName.Items.Clear();
				try
				{
					this.Cursor = global::System.Windows.Forms.Cursors.WaitCursor;
					foreach (string item in callback(this))
					{
						this.listName.Items.Add(item);
					}
					if (this.listName.Items.Count > 0)
					{
						this.listName.SelectedIndex = 0;
					}
				}
				catch (global::System.Exception)
				{
				}
				finally
				{
					this.Cursor = global::System.Windows.Forms.Cursors.Default;
				}
				this.ValidateForm();
			};
			this.ValidateForm();
		}

		[global::System.Diagnostics.DebuggerStepThrough]
		private void Setup()
		{
			UIHelper.SetDialogDefaults(this);
			UIHelper.SetFont(this);
		}

		private void buttonOK_Click(object sender, global::System.EventArgs e)
		{
			this.DialogResult = global::System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		private void buttonCancel_Click(object sender, global::System.EventArgs e)
		{
			this.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}

		private void ValidateForm()
		{
			if (!string.IsNullOrEmpty(this.textColumnName.Text) && !string.IsNullOrEmpty(this.textSite.Text) && this.listName.SelectedIndex > -1)
			{
				this.buttonOK.Enabled = true;
			}
			else
			{
				this.buttonOK.Enabled = false;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label4 = new global::System.Windows.Forms.Label();
			this.listDataType = new global::System.Windows.Forms.ComboBox();
			this.label2 = new global::System.Windows.Forms.Label();
			this.textColumnName = new global::System.Windows.Forms.TextBox();
			this.listConnections = new global::System.Windows.Forms.ComboBox();
			this.labelConnection = new global::System.Windows.Forms.Label();
			this.buttonOK = new global::System.Windows.Forms.Button();
			this.buttonCancel = new global::System.Windows.Forms.Button();
			this.label1 = new global::System.Windows.Forms.Label();
			this.textSite = new global::System.Windows.Forms.TextBox();
			this.label3 = new global::System.Windows.Forms.Label();
			this.label5 = new global::System.Windows.Forms.Label();
			this.listName = new global::System.Windows.Forms.ComboBox();
			this.checkHidden = new global::System.Windows.Forms.CheckBox();
			this.checkAllowNull = new global::System.Windows.Forms.CheckBox();
			base.SuspendLayout();
			this.label4.AutoSize = true;
			this.label4.Location = new global::System.Drawing.Point(23, 22);
			this.label4.Name = "label4";
			this.label4.Size = new global::System.Drawing.Size(171, 13);
			this.label4.TabIndex = 59;
			this.label4.Text = "Creates a new SharePoint Column.";
			this.listDataType.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.listDataType.FormattingEnabled = true;
			this.listDataType.Location = new global::System.Drawing.Point(170, 221);
			this.listDataType.Name = "listDataType";
			this.listDataType.Size = new global::System.Drawing.Size(288, 21);
			this.listDataType.TabIndex = 4;
			this.label2.AutoSize = true;
			this.label2.Location = new global::System.Drawing.Point(24, 224);
			this.label2.Name = "label2";
			this.label2.Size = new global::System.Drawing.Size(60, 13);
			this.label2.TabIndex = 56;
			this.label2.Text = "Data Type:";
			this.textColumnName.Location = new global::System.Drawing.Point(170, 183);
			this.textColumnName.Name = "textColumnName";
			this.textColumnName.Size = new global::System.Drawing.Size(288, 20);
			this.textColumnName.TabIndex = 3;
			this.listConnections.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.listConnections.FormattingEnabled = true;
			this.listConnections.Location = new global::System.Drawing.Point(170, 63);
			this.listConnections.Name = "listConnections";
			this.listConnections.Size = new global::System.Drawing.Size(288, 21);
			this.listConnections.TabIndex = 0;
			this.labelConnection.AutoSize = true;
			this.labelConnection.Location = new global::System.Drawing.Point(23, 66);
			this.labelConnection.Name = "labelConnection";
			this.labelConnection.Size = new global::System.Drawing.Size(119, 13);
			this.labelConnection.TabIndex = 52;
			this.labelConnection.Text = "SharePoint Connection:";
			this.buttonOK.Location = new global::System.Drawing.Point(291, 319);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new global::System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new global::System.EventHandler(this.buttonOK_Click);
			this.buttonCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new global::System.Drawing.Point(383, 319);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new global::System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new global::System.EventHandler(this.buttonCancel_Click);
			this.label1.AutoSize = true;
			this.label1.Location = new global::System.Drawing.Point(23, 102);
			this.label1.Name = "label1";
			this.label1.Size = new global::System.Drawing.Size(83, 13);
			this.label1.TabIndex = 61;
			this.label1.Text = "SharePoint Site:";
			this.textSite.Location = new global::System.Drawing.Point(170, 99);
			this.textSite.Name = "textSite";
			this.textSite.Size = new global::System.Drawing.Size(288, 20);
			this.textSite.TabIndex = 1;
			this.label3.AutoSize = true;
			this.label3.Location = new global::System.Drawing.Point(24, 148);
			this.label3.Name = "label3";
			this.label3.Size = new global::System.Drawing.Size(57, 13);
			this.label3.TabIndex = 63;
			this.label3.Text = "List Name:";
			this.label5.AutoSize = true;
			this.label5.Location = new global::System.Drawing.Point(24, 186);
			this.label5.Name = "label5";
			this.label5.Size = new global::System.Drawing.Size(76, 13);
			this.label5.TabIndex = 54;
			this.label5.Text = "Column Name:";
			this.listName.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.listName.FormattingEnabled = true;
			this.listName.Items.AddRange(new object[] { "GenericList", "DocumentLibrary" });
			this.listName.Location = new global::System.Drawing.Point(170, 145);
			this.listName.Name = "listName";
			this.listName.Size = new global::System.Drawing.Size(288, 21);
			this.listName.TabIndex = 2;
			this.checkHidden.AutoSize = true;
			this.checkHidden.Location = new global::System.Drawing.Point(170, 261);
			this.checkHidden.Name = "checkHidden";
			this.checkHidden.Size = new global::System.Drawing.Size(60, 17);
			this.checkHidden.TabIndex = 5;
			this.checkHidden.Text = "Hidden";
			this.checkHidden.UseVisualStyleBackColor = true;
			this.checkAllowNull.AutoSize = true;
			this.checkAllowNull.Checked = true;
			this.checkAllowNull.CheckState = global::System.Windows.Forms.CheckState.Checked;
			this.checkAllowNull.Location = new global::System.Drawing.Point(170, 284);
			this.checkAllowNull.Name = "checkAllowNull";
			this.checkAllowNull.Size = new global::System.Drawing.Size(72, 17);
			this.checkAllowNull.TabIndex = 6;
			this.checkAllowNull.Text = "Allow Null";
			this.checkAllowNull.UseVisualStyleBackColor = true;
			base.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new global::System.Drawing.Size(483, 357);
			base.Controls.Add(this.checkAllowNull);
			base.Controls.Add(this.checkHidden);
			base.Controls.Add(this.textSite);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.listName);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.listDataType);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label5);
			base.Controls.Add(this.textColumnName);
			base.Controls.Add(this.listConnections);
			base.Controls.Add(this.labelConnection);
			base.Controls.Add(this.buttonOK);
			base.Controls.Add(this.buttonCancel);
			base.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FCreateSharePointColumn";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create SharePoint Column";
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private global::System.ComponentModel.IContainer components;

		private global::System.Windows.Forms.Label label4;

		private global::System.Windows.Forms.ComboBox listDataType;

		private global::System.Windows.Forms.Label label2;

		private global::System.Windows.Forms.TextBox textColumnName;

		private global::System.Windows.Forms.ComboBox listConnections;

		private global::System.Windows.Forms.Label labelConnection;

		private global::System.Windows.Forms.Button buttonOK;

		private global::System.Windows.Forms.Button buttonCancel;

		private global::System.Windows.Forms.Label label1;

		private global::System.Windows.Forms.TextBox textSite;

		private global::System.Windows.Forms.Label label3;

		private global::System.Windows.Forms.Label label5;

		private global::System.Windows.Forms.ComboBox listName;

		private global::System.Windows.Forms.CheckBox checkHidden;

		private global::System.Windows.Forms.CheckBox checkAllowNull;
	}
}
