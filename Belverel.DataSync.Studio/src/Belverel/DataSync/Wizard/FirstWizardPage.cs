using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Wizard
{
    /// <summary>
    /// The welcome page of a wizard: a coloured band on the left and the page's own controls.
    /// </summary>
    public class FirstWizardPage : WizardPage
    {
        // The welcome text and warning labels the pages' designers fill in.
        protected Label lblExplanationOne;
        protected Label lblExplanationTwo;
        protected Label lblWarning;

        public FirstWizardPage()
        {
            lblExplanationOne = new Label { Location = new Point(180, 20), Size = new Size(300, 60), Font = new Font(SystemFonts.DialogFont.FontFamily, 11f, FontStyle.Bold) };
            lblExplanationTwo = new Label { Location = new Point(180, 90), Size = new Size(300, 80) };
            lblWarning = new Label { Location = new Point(180, 180), Size = new Size(300, 60), ForeColor = Color.DarkRed };
            Controls.Add(lblExplanationOne);
            Controls.Add(lblExplanationTwo);
            Controls.Add(lblWarning);
            Controls.Add(new Panel { Dock = DockStyle.Left, Width = 164, BackColor = Color.FromArgb(0, 114, 198) });
        }
    }
}
