namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages
{
    internal partial class SqlPageStart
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
            this.SuspendLayout();

            this.lblExplanationOne.Text = "Create a Table within your SQL Database that matches your source data.";
            this.lblExplanationTwo.Visible = false;
            this.lblWarning.Visible = false;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SqlPageStart";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
