namespace Belverel.DataSync.Providers.Analysis.TypeEditors
{
    partial class FDataSyncProject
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOpenDataSync = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonOpenDataSync
            // 
            this.buttonOpenDataSync.Location = new System.Drawing.Point(104, 25);
            this.buttonOpenDataSync.Name = "buttonOpenDataSync";
            this.buttonOpenDataSync.Size = new System.Drawing.Size(174, 61);
            this.buttonOpenDataSync.TabIndex = 0;
            this.buttonOpenDataSync.Text = "Open in Data Sync";
            this.buttonOpenDataSync.UseVisualStyleBackColor = true;
            this.buttonOpenDataSync.Click += new System.EventHandler(this.buttonOpenDataSync_Click);
            // 
            // FDataSyncProject
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(383, 119);
            this.Controls.Add(this.buttonOpenDataSync);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FDataSyncProject";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Data Sync Project";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonOpenDataSync;
    }
}
