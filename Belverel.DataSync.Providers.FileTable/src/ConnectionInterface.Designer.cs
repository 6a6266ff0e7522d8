namespace Belverel.DataSync.Providers.FileTable
{
    partial class ConnectionInterface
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

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.listConnectionType = new System.Windows.Forms.ComboBox();
            this.panelConnection = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.textPath = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 11);
            this.label1.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 13);
            this.label1.TabIndex = 9;
            this.label1.Text = "Connection Type:";
            // 
            // listConnectionType
            // 
            this.listConnectionType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listConnectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listConnectionType.FormattingEnabled = true;
            this.listConnectionType.Location = new System.Drawing.Point(6, 30);
            this.listConnectionType.Margin = new System.Windows.Forms.Padding(6);
            this.listConnectionType.Name = "listConnectionType";
            this.listConnectionType.Size = new System.Drawing.Size(442, 21);
            this.listConnectionType.TabIndex = 8;
            // 
            // panelConnection
            // 
            this.panelConnection.Location = new System.Drawing.Point(6, 64);
            this.panelConnection.Margin = new System.Windows.Forms.Padding(0);
            this.panelConnection.Name = "panelConnection";
            this.panelConnection.Size = new System.Drawing.Size(441, 308);
            this.panelConnection.TabIndex = 10;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 390);
            this.label2.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Path";
            // 
            // textPath
            // 
            this.textPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textPath.Location = new System.Drawing.Point(6, 406);
            this.textPath.Name = "textPath";
            this.textPath.Size = new System.Drawing.Size(441, 20);
            this.textPath.TabIndex = 12;
            // 
            // ConnectionInterface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textPath);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panelConnection);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listConnectionType);
            this.Name = "ConnectionInterface";
            this.Size = new System.Drawing.Size(454, 446);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox listConnectionType;
        private System.Windows.Forms.Panel panelConnection;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textPath;
        private Providers.SharePoint.UI.SharePointBelverelAuth SharePointBelverelAuth;
        private Providers.SharePoint.UI.SharePointCustomAuth SharePointCustomAuth;
    }
}
