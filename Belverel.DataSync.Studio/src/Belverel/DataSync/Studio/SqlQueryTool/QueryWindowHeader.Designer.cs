namespace Belverel.DataSync.Studio.SqlQueryTool
{
    partial class QueryWindowHeader
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QueryWindowHeader));
            this.buttonRunQuery = new System.Windows.Forms.Button();
            this.labelConnection = new System.Windows.Forms.Label();
            this.buttonConnection = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonRunQuery
            // 
            this.buttonRunQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRunQuery.Image = ((System.Drawing.Image)(resources.GetObject("buttonRunQuery.Image")));
            this.buttonRunQuery.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonRunQuery.Location = new System.Drawing.Point(758, 36);
            this.buttonRunQuery.Name = "buttonRunQuery";
            this.buttonRunQuery.Size = new System.Drawing.Size(140, 23);
            this.buttonRunQuery.TabIndex = 0;
            this.buttonRunQuery.Text = "&Run Query";
            this.buttonRunQuery.UseVisualStyleBackColor = true;
            this.buttonRunQuery.Click += new System.EventHandler(this.buttonRunQuery_Click);
            // 
            // labelConnection
            // 
            this.labelConnection.AutoEllipsis = true;
            this.labelConnection.BackColor = System.Drawing.Color.FromArgb(57, 66, 73);
            this.labelConnection.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelConnection.ForeColor = System.Drawing.SystemColors.Window;
            this.labelConnection.Location = new System.Drawing.Point(0, 0);
            this.labelConnection.Margin = new System.Windows.Forms.Padding(16, 0, 16, 0);
            this.labelConnection.Name = "labelConnection";
            this.labelConnection.Size = new System.Drawing.Size(914, 23);
            this.labelConnection.TabIndex = 1;
            this.labelConnection.Text = "Connection";
            this.labelConnection.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // buttonConnection
            // 
            this.buttonConnection.Image = ((System.Drawing.Image)(resources.GetObject("buttonConnection.Image")));
            this.buttonConnection.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonConnection.Location = new System.Drawing.Point(14, 36);
            this.buttonConnection.Name = "buttonConnection";
            this.buttonConnection.Size = new System.Drawing.Size(122, 23);
            this.buttonConnection.TabIndex = 2;
            this.buttonConnection.Text = "Connection";
            this.buttonConnection.UseVisualStyleBackColor = true;
            this.buttonConnection.Click += new System.EventHandler(this.buttonConnection_Click);
            // 
            // QueryWindowHeader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonConnection);
            this.Controls.Add(this.labelConnection);
            this.Controls.Add(this.buttonRunQuery);
            this.Name = "QueryWindowHeader";
            this.Size = new System.Drawing.Size(914, 74);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button buttonRunQuery;
        private System.Windows.Forms.Label labelConnection;
        private System.Windows.Forms.Button buttonConnection;
    }
}
