namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages
{
    internal partial class SqlPageDatabase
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
            this.label1 = new System.Windows.Forms.Label();
            this.listDatabases = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textTableName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(36, 86);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Database:";

            this.listDatabases.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listDatabases.FormattingEnabled = true;
            this.listDatabases.Location = new System.Drawing.Point(39, 112);
            this.listDatabases.Name = "listDatabases";
            this.listDatabases.Size = new System.Drawing.Size(362, 21);
            this.listDatabases.TabIndex = 2;
            this.listDatabases.SelectedIndexChanged += new System.EventHandler(this.listDatabases_SelectedIndexChanged);

            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(36, 152);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Table Name:";

            this.textTableName.Location = new System.Drawing.Point(39, 179);
            this.textTableName.Name = "textTableName";
            this.textTableName.Size = new System.Drawing.Size(362, 20);
            this.textTableName.TabIndex = 4;
            this.textTableName.TextChanged += new System.EventHandler(this.textTableName_TextChanged);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textTableName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listDatabases);
            this.Name = "SqlPageDatabase";
            this.SubTitle = "Select Database and Table Name";
            this.Title = "Select Database";
            this.Controls.SetChildIndex(this.listDatabases, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.textTableName, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox listDatabases;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textTableName;
    }
}
