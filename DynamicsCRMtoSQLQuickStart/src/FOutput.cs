using System;
using System.IO;
using System.Windows.Forms;

namespace DynamicsCRMtoSQLQuickStart
{
    /// <summary>
    /// Asks where the generated files go: the output folder, the solution name (the .dsrun and
    /// .dsconn file names) and whether the SQL tables are created. The 001 marketing list program
    /// builds this file too.
    /// </summary>
    public class FOutput : Form
    {
        public string OutputPath { get { return textOutputPath.Text; } set { textOutputPath.Text = value; } }
        public string SolutionName { get { return textSolutionName.Text; } set { textSolutionName.Text = value; } }
        public bool CreateSQLTables { get { return checkCreateSQLTables.Checked; } set { checkCreateSQLTables.Checked = value; } }

        public FOutput()
        {
            InitializeComponent();
            textOutputPath.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Data Sync Projects");
            textSolutionName.Text = "Solution";
        }

        private void ButtonBrowseClick(object sender, EventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.SelectedPath = textOutputPath.Text;
                if (fbd.ShowDialog(this) == DialogResult.OK)
                    textOutputPath.Text = fbd.SelectedPath;
            }
        }

        private void ButtonOKClick(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(OutputPath) || String.IsNullOrEmpty(SolutionName))
                return;

            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textOutputPath = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textSolutionName = new System.Windows.Forms.TextBox();
            this.checkCreateSQLTables = new System.Windows.Forms.CheckBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Text = "Output Folder:";
            this.textOutputPath.Location = new System.Drawing.Point(120, 12);
            this.textOutputPath.Name = "textOutputPath";
            this.textOutputPath.Size = new System.Drawing.Size(250, 23);
            this.buttonBrowse.Location = new System.Drawing.Point(376, 11);
            this.buttonBrowse.Size = new System.Drawing.Size(30, 25);
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.Click += new System.EventHandler(this.ButtonBrowseClick);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 47);
            this.label2.Text = "Solution Name:";
            this.textSolutionName.Location = new System.Drawing.Point(120, 44);
            this.textSolutionName.Name = "textSolutionName";
            this.textSolutionName.Size = new System.Drawing.Size(250, 23);
            this.checkCreateSQLTables.AutoSize = true;
            this.checkCreateSQLTables.Location = new System.Drawing.Point(120, 76);
            this.checkCreateSQLTables.Name = "checkCreateSQLTables";
            this.checkCreateSQLTables.Text = "Create SQL Tables";
            this.buttonOK.Location = new System.Drawing.Point(250, 110);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 27);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.ButtonOKClick);
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(331, 110);
            this.buttonCancel.Size = new System.Drawing.Size(75, 27);
            this.buttonCancel.Text = "Cancel";
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(420, 150);
            this.Controls.AddRange(new Control[] { label1, textOutputPath, buttonBrowse, label2, textSolutionName, checkCreateSQLTables, buttonOK, buttonCancel });
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FOutput";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Output";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textOutputPath;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textSolutionName;
        private System.Windows.Forms.CheckBox checkCreateSQLTables;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
    }
}
