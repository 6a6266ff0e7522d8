using System.Windows.Forms;

namespace SQLServerQuickStart
{
    /// <summary>
    /// Main window. The form's own file is missing; Program.Main is its only caller, so it is the
    /// plain window that program opens.
    /// </summary>
    public class FMain : Form
    {
        public FMain()
        {
            this.ClientSize = new System.Drawing.Size(556, 400);
            this.Name = "FMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SQL Server Quick Start";
        }
    }
}
