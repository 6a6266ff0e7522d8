namespace Belverel.DataSync.Studio.Wizards.CreateXmlDataSet.Pages
{
    partial class XmlDataSetPageStart : Belverel.DataSync.Wizard.FirstWizardPage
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
            this.SuspendLayout();
            //
            // lblExplanationOne
            //
            this.lblExplanationOne.Text = "Create a Xml DataSet file";
            //
            // lblExplanationTwo
            //
            this.lblExplanationTwo.Visible = false;
            //
            // lblWarning
            //
            this.lblWarning.Visible = false;
            //
            // XmlDataSetPageStart
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "XmlDataSetPageStart";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
