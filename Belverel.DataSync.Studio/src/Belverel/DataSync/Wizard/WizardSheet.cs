// The Belverel.DataSync.Wizard base the Studio's wizards derive from: the same wizard base as 028's Belverel.BDC.Wizard, taken in under this namespace.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Belverel.DataSync.Wizard
{
    /// <summary>
    /// Dialog that hosts WizardPage controls in one panel and shows one at a time. Next and Finish
    /// share a position, and only one of them is visible.
    /// </summary>
    public class WizardSheet : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlPage;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Label lblLine;

        private List<WizardPage> pages;
        private WizardPage activePage;
        private object sharedData;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlPage = new System.Windows.Forms.Panel();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.lblLine = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlPage
            // 
            this.pnlPage.BackColor = System.Drawing.SystemColors.Window;
            this.pnlPage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlPage.Location = new System.Drawing.Point(0, 0);
            this.pnlPage.Name = "pnlPage";
            this.pnlPage.Size = new System.Drawing.Size(500, 315);
            this.pnlPage.TabIndex = 0;
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.lblLine);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Controls.Add(this.btnFinish);
            this.pnlButtons.Controls.Add(this.btnNext);
            this.pnlButtons.Controls.Add(this.btnBack);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Location = new System.Drawing.Point(0, 315);
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(500, 45);
            this.pnlButtons.TabIndex = 1;
            // 
            // lblLine
            // 
            this.lblLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblLine.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblLine.Location = new System.Drawing.Point(0, 0);
            this.lblLine.Name = "lblLine";
            this.lblLine.Size = new System.Drawing.Size(500, 3);
            this.lblLine.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.Location = new System.Drawing.Point(409, 10);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnFinish.Location = new System.Drawing.Point(318, 10);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.TabIndex = 2;
            this.btnFinish.Text = "&Finish";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnNext.Location = new System.Drawing.Point(318, 10);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 1;
            this.btnNext.Text = "&Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // btnBack
            // 
            this.btnBack.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnBack.Location = new System.Drawing.Point(237, 10);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 0;
            this.btnBack.Text = "< &Back";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.backButton_Click);
            // 
            // WizardSheet
            // 
            this.AcceptButton = this.btnFinish;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(500, 360);
            this.ControlBox = false;
            this.Controls.Add(this.pnlPage);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WizardSheet";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "WizardSheet";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WizardSheet_FormClosing);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public WizardSheet()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Skipped in the designer so no page is activated at design time. With no pages, every
            // button flag is cleared.
            if (!DesignMode)
            {
                if (Pages.Count > 0)
                {
                    SetActivePage(0);
                }
                else
                {
                    this.SetWizardButtons(WizardButtons.None);
                }
            }
        }

        protected virtual void OnQueryCancel(CancelEventArgs e)
        {
            if (activePage != null)
            {
                activePage.OnQueryCancel(e);
            }
        }

        public List<WizardPage> Pages
        {
            get
            {
                if (pages == null)
                {
                    pages = new List<WizardPage>();
                }
                return pages;
            }
        }

        /// <summary>
        /// Object the pages use to pass data between steps.
        /// </summary>
        public object SharedData
        {
            get { return sharedData; }
            set
            {
                if (sharedData != value)
                {
                    sharedData = value;
                }
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside Pages.
        /// </summary>
        public void SetActivePage(int pageIndex)
        {
            if (pageIndex < 0 || pageIndex >= Pages.Count)
            {
                throw new ArgumentOutOfRangeException("pageIndex");
            }

            SetActivePage(Pages[pageIndex]);
        }


        private WizardPage ActivePage
        {
            get { return activePage; }
            set
            {
                if (activePage != value)
                {
                    activePage = value;
                }
            }
        }

        private void SetActivePage(string newPageName)
        {
            WizardPage newPage = FindPage(newPageName);
            if (newPage == null)
            {
                throw new Exception(String.Format("Can't find page named {0}", newPageName));
            }

            SetActivePage(newPage);
        }

        private WizardPage FindPage(string pageName)
        {
            foreach (WizardPage page in Pages)
            {
                if (page.Name == pageName)
                {
                    return page;
                }
            }
            return null;
        }

        /// <summary>
        /// Pages are added to the panel on first activation. Every page other than the resulting
        /// active page is hidden.
        /// </summary>
        private void SetActivePage(WizardPage newPage)
        {
            WizardPage prevPage = ActivePage;

            // Add the new page to our control (if we haven't alread
            // done so).
            if (!pnlPage.Controls.Contains(newPage))
            {
                pnlPage.Controls.Add(newPage);
            }

            ActivePage = newPage;    // so queried methods can see the active page, buttons, data, etc.

            // Call the pages method that will set whether or not it is a finish page, or used shared data, etc.
            CancelEventArgs args = new CancelEventArgs();
            // A cancelled OnSetActive rolls back to the previous page, which is null on the first
            // activation.
            newPage.OnSetActive(args);
            if (args.Cancel)
            {
                ActivePage = prevPage;
            }

            // Display the active page.
            foreach (WizardPage page in Pages)
            {
                page.Visible = page == ActivePage;
            }
        }

        /// <summary>
        /// Proposes the page delta steps away. An out-of-range target stays on the current page, so
        /// Back on page 0 proposes page 0. The page handler may change NewPage or set Cancel.
        /// </summary>
        private WizardPageEventArgs PreChangePage(int delta)
        {
            int activeIndex = GetActiveIndex();

            // Find proposed page
            int newIndex = activeIndex + delta;
            if (newIndex < 0 || newIndex >= pages.Count)
            {
                newIndex = activeIndex;
            }

            WizardPage newPage = Pages[newIndex];
            WizardPageEventArgs e = new WizardPageEventArgs();
            e.NewPage = newPage.Name;
            e.Cancel = false;
            return e;
        }

        private int GetActiveIndex()
        {
            if (Pages.Contains(ActivePage))
            {
                return Pages.IndexOf(ActivePage);
            }
            return -1;
        }

        private void PostChangePage(WizardPageEventArgs e)
        {
            if (!e.Cancel)
            {
                // Pages are switched by name, so names must be unique and present in Pages or
                // SetActivePage throws.
                SetActivePage(e.NewPage);
            }
        }

        /// <summary>
        /// Flags are tested bitwise. Commit or Finish shows Finish in place of Next and makes it
        /// the Enter button. Commit alone shows Finish but leaves it disabled.
        /// </summary>
        internal void SetWizardButtons(WizardButtons buttons)
        {
            btnBack.Enabled = ((buttons & WizardButtons.Back) != 0);
            btnNext.Enabled = ((buttons & WizardButtons.Next) != 0);
            btnFinish.Enabled = ((buttons & WizardButtons.Finish) != 0);

            if ((buttons & (WizardButtons.Commit | WizardButtons.Finish)) != 0)
            {
                btnFinish.Visible = true;
                btnNext.Visible = false;
                AcceptButton = btnFinish;
            }
            else
            {
                btnFinish.Visible = false;
                btnNext.Visible = true;
                AcceptButton = btnNext;
            }
        }

        /// <summary>
        /// Only the first of Back, Next or Finish present in the flags is clicked.
        /// </summary>
        internal void PressButton(WizardButtons buttons)
        {
            if ((buttons & WizardButtons.Back) == WizardButtons.Back)
            {
                btnBack.PerformClick();
            }
            else if ((buttons & WizardButtons.Next) == WizardButtons.Next)
            {
                btnNext.PerformClick();
            }
            else if ((buttons & WizardButtons.Finish) == WizardButtons.Finish)
            {
                btnFinish.PerformClick();
            }
        }

        internal void EnableCancelButton(bool enableCancelButton)
        {
            btnCancel.Enabled = enableCancelButton;
        }

        /// <summary>
        /// Final state: only Finish is enabled and Cancel is hidden. Cancel is still enabled so
        /// that closing the form is not blocked.
        /// </summary>
        internal void ButtonsFinish()
        {
            EnableCancelButton(true);
            SetWizardButtons(WizardButtons.Finish);
            btnCancel.Visible = false;
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                WizardPageEventArgs eventArgs = this.PreChangePage(-1);
                activePage.OnWizardBack(eventArgs);
                this.PostChangePage(eventArgs);
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                WizardPageEventArgs eventArgs = this.PreChangePage(1);
                activePage.OnWizardNext(eventArgs);
                this.PostChangePage(eventArgs);
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Closes with OK only if the page did not cancel OnWizardFinish.
        /// </summary>
        private void finishButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                CancelEventArgs ea = new CancelEventArgs();
                activePage.OnWizardFinish(ea);
                if (!ea.Cancel)
                {
                    this.DialogResult = DialogResult.OK;
                    Close();
                }
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closing is blocked while Cancel is disabled. While Finish is disabled, the active page
        /// may veto through OnQueryCancel. With Finish enabled, the form closes without asking.
        /// </summary>
        private void WizardSheet_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!btnCancel.Enabled)
            {
                e.Cancel = true;
            }
            else if (!btnFinish.Enabled)
            {
                OnQueryCancel(e);
            }
        }
    }
}
