namespace Belverel.DataSync.Studio.Wizards.CreateSQLiteDatabase
{
    internal partial class FCreateSQLiteDatabase
    {
        private System.ComponentModel.IContainer components = null;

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
            this.label4 = new System.Windows.Forms.Label();
            this.textTableName = new System.Windows.Forms.TextBox();
            this.labelEntityName = new System.Windows.Forms.Label();
            this.listConnections = new System.Windows.Forms.ComboBox();
            this.labelConnection = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textDatabaseFileName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonBrowseDatabase = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(24, 23);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(337, 13);
            this.label4.TabIndex = 59;
            this.label4.Text = "Creates a new SQLite Database Table based on the defined Schema.";

            this.textTableName.Location = new System.Drawing.Point(158, 142);
            this.textTableName.Name = "textTableName";
            this.textTableName.Size = new System.Drawing.Size(288, 20);
            this.textTableName.TabIndex = 53;

            this.labelEntityName.AutoSize = true;
            this.labelEntityName.Location = new System.Drawing.Point(24, 145);
            this.labelEntityName.Name = "labelEntityName";
            this.labelEntityName.Size = new System.Drawing.Size(68, 13);
            this.labelEntityName.TabIndex = 54;
            this.labelEntityName.Text = "Table Name:";

            this.listConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listConnections.FormattingEnabled = true;
            this.listConnections.Location = new System.Drawing.Point(158, 64);
            this.listConnections.Name = "listConnections";
            this.listConnections.Size = new System.Drawing.Size(288, 21);
            this.listConnections.TabIndex = 51;
            this.listConnections.SelectedIndexChanged += new System.EventHandler(this.listConnections_SelectedIndexChanged);

            this.labelConnection.AutoSize = true;
            this.labelConnection.Location = new System.Drawing.Point(24, 67);
            this.labelConnection.Name = "labelConnection";
            this.labelConnection.Size = new System.Drawing.Size(99, 13);
            this.labelConnection.TabIndex = 52;
            this.labelConnection.Text = "SQLite Connection:";

            this.buttonOK.Location = new System.Drawing.Point(279, 188);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 49;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);

            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(371, 188);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 50;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);

            this.textDatabaseFileName.Location = new System.Drawing.Point(158, 102);
            this.textDatabaseFileName.Name = "textDatabaseFileName";
            this.textDatabaseFileName.Size = new System.Drawing.Size(253, 20);
            this.textDatabaseFileName.TabIndex = 60;

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 105);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 13);
            this.label1.TabIndex = 61;
            this.label1.Text = "Database File name:";

            this.buttonBrowseDatabase.Location = new System.Drawing.Point(418, 100);
            this.buttonBrowseDatabase.Name = "buttonBrowseDatabase";
            this.buttonBrowseDatabase.Size = new System.Drawing.Size(28, 23);
            this.buttonBrowseDatabase.TabIndex = 62;
            this.buttonBrowseDatabase.Text = "...";
            this.buttonBrowseDatabase.UseVisualStyleBackColor = true;
            this.buttonBrowseDatabase.Click += new System.EventHandler(this.buttonBrowseDatabase_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(483, 237);
            this.Controls.Add(this.buttonBrowseDatabase);
            this.Controls.Add(this.textDatabaseFileName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textTableName);
            this.Controls.Add(this.labelEntityName);
            this.Controls.Add(this.listConnections);
            this.Controls.Add(this.labelConnection);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FCreateSQLiteDatabase";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create SQLLite Database Table";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox textTableName;
        private System.Windows.Forms.Label labelEntityName;
        private System.Windows.Forms.ComboBox listConnections;
        private System.Windows.Forms.Label labelConnection;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TextBox textDatabaseFileName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonBrowseDatabase;
    }
}
