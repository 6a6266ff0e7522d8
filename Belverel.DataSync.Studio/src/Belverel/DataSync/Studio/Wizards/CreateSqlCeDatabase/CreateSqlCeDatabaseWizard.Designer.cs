namespace Belverel.DataSync.Studio.Wizards.CreateSqlCeDatabase
{
    internal partial class CreateSqlCeDatabaseWizard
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

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 360);
            this.Name = "CreateSqlCeDatabaseWizard";
            this.Text = "Sql Ce Database Wizard";
            this.ResumeLayout(false);
        }
    }
}
