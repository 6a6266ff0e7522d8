namespace Belverel.DataSync.Studio
{
	internal class FCreateSharePointList : global::System.Windows.Forms.Form
	{
		public string Connection
		{
			get
			{
				string text;
				if (this.listConnections.SelectedIndex <= 0)
				{
					text = null;
				}
				else
				{
					text = this.listConnections.Text;
				}
				return text;
			}
		}

		public string SharePointSite
		{
			get
			{
				return this.textSite.Text;
			}
		}

		public string ListType
		{
			get
			{
				return this.listType.Text;
			}
		}

		public string ListName
		{
			get
			{
				return this.textListName.Text;
			}
		}

		public string TitleColumn
		{
			get
			{
				string text;
				if (this.listTitleColumn.SelectedIndex <= 0)
				{
					text = null;
				}
				else
				{
					text = this.listTitleColumn.Text;
				}
				return text;
			}
		}

		public FCreateSharePointList()
		{
			this.InitializeComponent();
			this.Setup();
		}

		public FCreateSharePointList(global::System.Collections.Generic.IEnumerable<ConnectionRegistryItem> connections, DataSchema schema)
		{
			this.InitializeComponent();
			this.Setup();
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
			this.listTitleColumn.Items.Clear();
			this.listTitleColumn.Items.Add("[Not Set]");
            foreach (DataSchemaItem item in global::System.Linq.Enumerable.Where<DataSchemaItem>(schema.Map, (DataSchemaItem dt) => dt.DataType == typeof(string)))
            {
                this.listTitleColumn.Items.Add(item.ColumnDisplayNameA);
            }
			if (this.listTitleColumn.Items.Count > 1)
			{
				this.listTitleColumn.SelectedIndex = 1;
			}
			if (this.listType.Items.Count > 0)
			{
				this.listType.SelectedIndex = 0;
			}
			this.textListName.TextChanged += delegate(object sender, global::System.EventArgs e)
			{
				this.ValidateForm();
			};
			this.textSite.TextChanged += delegate(object sender, global::System.EventArgs e)
			{
				this.ValidateForm();
			};
			this.listConnections.SelectedIndexChanged += delegate(object sender, global::System.EventArgs e)
			{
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
			if (!string.IsNullOrEmpty(this.textListName.Text) && !string.IsNullOrEmpty(this.textSite.Text))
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
            this.listTitleColumn = new global::System.Windows.Forms.ComboBox();
            this.label2 = new global::System.Windows.Forms.Label();
            this.textListName = new global::System.Windows.Forms.TextBox();
            this.listConnections = new global::System.Windows.Forms.ComboBox();
            this.labelConnection = new global::System.Windows.Forms.Label();
            this.buttonOK = new global::System.Windows.Forms.Button();
            this.buttonCancel = new global::System.Windows.Forms.Button();
            this.listType = new global::System.Windows.Forms.ComboBox();
            this.label1 = new global::System.Windows.Forms.Label();
            this.textSite = new global::System.Windows.Forms.TextBox();
            this.label3 = new global::System.Windows.Forms.Label();
            this.label5 = new global::System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new global::System.Drawing.Point(23, 22);
            this.label4.Name = "label4";
            this.label4.Size = new global::System.Drawing.Size(297, 13);
            this.label4.TabIndex = 59;
            this.label4.Text = "Creates a new SharePoint List based on the defined Schema.";
            // 
            // listTitleColumn
            // 
            this.listTitleColumn.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listTitleColumn.FormattingEnabled = true;
            this.listTitleColumn.Location = new global::System.Drawing.Point(170, 221);
            this.listTitleColumn.Name = "listTitleColumn";
            this.listTitleColumn.Size = new global::System.Drawing.Size(288, 21);
            this.listTitleColumn.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new global::System.Drawing.Point(24, 224);
            this.label2.Name = "label2";
            this.label2.Size = new global::System.Drawing.Size(68, 13);
            this.label2.TabIndex = 56;
            this.label2.Text = "Title Column:";
            // 
            // textListName
            // 
            this.textListName.Location = new global::System.Drawing.Point(170, 183);
            this.textListName.Name = "textListName";
            this.textListName.Size = new global::System.Drawing.Size(288, 20);
            this.textListName.TabIndex = 3;
            // 
            // listConnections
            // 
            this.listConnections.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listConnections.FormattingEnabled = true;
            this.listConnections.Location = new global::System.Drawing.Point(170, 63);
            this.listConnections.Name = "listConnections";
            this.listConnections.Size = new global::System.Drawing.Size(288, 21);
            this.listConnections.TabIndex = 0;
            // 
            // labelConnection
            // 
            this.labelConnection.AutoSize = true;
            this.labelConnection.Location = new global::System.Drawing.Point(23, 66);
            this.labelConnection.Name = "labelConnection";
            this.labelConnection.Size = new global::System.Drawing.Size(119, 13);
            this.labelConnection.TabIndex = 52;
            this.labelConnection.Text = "SharePoint Connection:";
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new global::System.Drawing.Point(291, 270);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new global::System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new global::System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new global::System.Drawing.Point(383, 270);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new global::System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new global::System.EventHandler(this.buttonCancel_Click);
            // 
            // listType
            // 
            this.listType.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listType.FormattingEnabled = true;
            this.listType.Items.AddRange(new object[] {
            "GenericList",
            "DocumentLibrary"});
            this.listType.Location = new global::System.Drawing.Point(170, 145);
            this.listType.Name = "listType";
            this.listType.Size = new global::System.Drawing.Size(288, 21);
            this.listType.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new global::System.Drawing.Point(23, 102);
            this.label1.Name = "label1";
            this.label1.Size = new global::System.Drawing.Size(83, 13);
            this.label1.TabIndex = 61;
            this.label1.Text = "SharePoint Site:";
            // 
            // textSite
            // 
            this.textSite.Location = new global::System.Drawing.Point(170, 99);
            this.textSite.Name = "textSite";
            this.textSite.Size = new global::System.Drawing.Size(288, 20);
            this.textSite.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new global::System.Drawing.Point(24, 154);
            this.label3.Name = "label3";
            this.label3.Size = new global::System.Drawing.Size(53, 13);
            this.label3.TabIndex = 63;
            this.label3.Text = "List Type:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new global::System.Drawing.Point(24, 186);
            this.label5.Name = "label5";
            this.label5.Size = new global::System.Drawing.Size(57, 13);
            this.label5.TabIndex = 54;
            this.label5.Text = "List Name:";
            // 
            // FCreateSharePointList
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(483, 308);
            this.Controls.Add(this.textSite);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.listTitleColumn);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textListName);
            this.Controls.Add(this.listConnections);
            this.Controls.Add(this.labelConnection);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FCreateSharePointList";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create SharePoint List";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		private global::System.ComponentModel.IContainer components;

		private global::System.Windows.Forms.Label label4;

		private global::System.Windows.Forms.ComboBox listTitleColumn;

		private global::System.Windows.Forms.Label label2;

		private global::System.Windows.Forms.TextBox textListName;

		private global::System.Windows.Forms.ComboBox listConnections;

		private global::System.Windows.Forms.Label labelConnection;

		private global::System.Windows.Forms.Button buttonOK;

		private global::System.Windows.Forms.Button buttonCancel;

		private global::System.Windows.Forms.ComboBox listType;
		private global::System.Windows.Forms.Label label1;
		private global::System.Windows.Forms.TextBox textSite;
		private global::System.Windows.Forms.Label label3;
		private global::System.Windows.Forms.Label label5;
	}
}
