using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Belverel.DataSync.Wizard
{
    /// <summary>
    /// Flags for the buttons a page shows; Finish takes the place of Next.
    /// </summary>
    [Flags]
    public enum WizardButtons
    {
        None = 0,
        Back = 1,
        Next = 2,
        Finish = 4
    }

    /// <summary>
    /// Event Args for the WizardPage Change Event; NewPage is the name of the page to show.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
        public string NewPage { get; set; }
    }

    /// <summary>
    /// Dialog that hosts the wizard pages in one panel and shows one at a time; the pages share
    /// SharedData. Built on the Belverel.BDC.Wizard.WizardSheet of part 028.
    /// </summary>
    public class WizardSheet : Form
    {
        private System.Windows.Forms.Panel pnlPage;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;

        private readonly List<WizardPage> pages = new List<WizardPage>();
        private WizardPage activePage;

        public WizardSheet()
        {
            this.pnlPage = new System.Windows.Forms.Panel();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            this.pnlPage.BackColor = System.Drawing.SystemColors.Window;
            this.pnlPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPage.Name = "pnlPage";
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Controls.Add(this.btnFinish);
            this.pnlButtons.Controls.Add(this.btnNext);
            this.pnlButtons.Controls.Add(this.btnBack);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(500, 45);
            this.btnCancel.Location = new System.Drawing.Point(409, 10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += (s, e) => this.Close();
            this.btnFinish.Location = new System.Drawing.Point(318, 10);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.Text = "&Finish";
            this.btnFinish.Click += new System.EventHandler(this.finishButton_Click);
            this.btnNext.Location = new System.Drawing.Point(318, 10);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.Text = "&Next >";
            this.btnNext.Click += (s, e) => ChangePage(1);
            this.btnBack.Location = new System.Drawing.Point(237, 10);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.Text = "< &Back";
            this.btnBack.Click += (s, e) => ChangePage(-1);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(500, 360);
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardSheet";
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public List<WizardPage> Pages { get { return pages; } }

        /// <summary>
        /// Object the pages use to pass data between steps.
        /// </summary>
        public object SharedData { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!DesignMode && Pages.Count > 0)
                SetActivePage(Pages[0]);
        }

        private void SetActivePage(WizardPage newPage)
        {
            WizardPage prevPage = activePage;

            if (!pnlPage.Controls.Contains(newPage))
                pnlPage.Controls.Add(newPage);

            activePage = newPage;
            CancelEventArgs args = new CancelEventArgs();
            newPage.OnSetActive(args);
            if (args.Cancel && prevPage != null)
                activePage = prevPage;

            foreach (WizardPage page in Pages)
                page.Visible = page == activePage;
        }

        /// <summary>
        /// Proposes the page delta steps away; the active page may change it or cancel the move.
        /// </summary>
        private void ChangePage(int delta)
        {
            int newIndex = Pages.IndexOf(activePage) + delta;
            if (newIndex < 0 || newIndex >= Pages.Count)
                return;

            var e = new WizardPageEventArgs { NewPage = Pages[newIndex].Name };
            if (delta > 0)
                activePage.OnWizardNext(e);
            else
                activePage.OnWizardBack(e);

            if (!e.Cancel)
                SetActivePage(Pages.Find(p => p.Name == e.NewPage));
        }

        internal void SetWizardButtons(WizardButtons buttons)
        {
            btnBack.Enabled = (buttons & WizardButtons.Back) != 0;
            btnNext.Enabled = (buttons & WizardButtons.Next) != 0;
            btnFinish.Visible = (buttons & WizardButtons.Finish) != 0;
            btnNext.Visible = !btnFinish.Visible;
            AcceptButton = btnFinish.Visible ? btnFinish : btnNext;
        }

        internal void EnableCancelButton(bool enable)
        {
            btnCancel.Enabled = enable;
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            CancelEventArgs ea = new CancelEventArgs();
            activePage.OnWizardFinish(ea);
            if (!ea.Cancel)
            {
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }
    }

    /// <summary>
    /// A page of a WizardSheet.
    /// </summary>
    public class WizardPage : UserControl
    {
        public WizardPage()
        {
            this.Size = new System.Drawing.Size(500, 315);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!DesignMode)
                Dock = DockStyle.Fill;
        }

        protected WizardSheet GetWizard()
        {
            return ParentForm as WizardSheet;
        }

        protected void SetWizardButtons(WizardButtons buttons)
        {
            GetWizard()?.SetWizardButtons(buttons);
        }

        protected void EnableCancelButton(bool enable)
        {
            GetWizard()?.EnableCancelButton(enable);
        }

        public virtual void OnSetActive(CancelEventArgs e)
        {
        }

        public virtual void OnWizardNext(WizardPageEventArgs e)
        {
        }

        public virtual void OnWizardBack(WizardPageEventArgs e)
        {
        }

        public virtual void OnWizardFinish(CancelEventArgs e)
        {
        }
    }

    /// <summary>
    /// A page inside the wizard (not the first or the last).
    /// </summary>
    public class InternalWizardPage : WizardPage
    {
    }
}
