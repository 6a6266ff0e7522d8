using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.BDC.Wizard
{
    /// <summary>
    /// A page of a WizardSheet. The sheet finds pages by Name, so each page needs its own Name.
    /// </summary>
    public class WizardPage : UserControl
    {
        public WizardPage()
        {
            this.Size = new Size(500, 315);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!DesignMode)
                Dock = DockStyle.Fill;
        }

        /// <summary>
        /// The sheet this page is shown in (null until the page is on a sheet).
        /// </summary>
        protected WizardSheet Wizard
        {
            get { return ParentForm as WizardSheet; }
        }

        /// <summary>
        /// The data all pages of the sheet share.
        /// </summary>
        protected object SharedData
        {
            get { return Wizard != null ? Wizard.SharedData : null; }
        }

        protected void SetWizardButtons(WizardButtons buttons)
        {
            if (Wizard != null) Wizard.SetWizardButtons(buttons);
        }

        protected void EnableCancelButton(bool enable)
        {
            if (Wizard != null) Wizard.EnableCancelButton(enable);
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

        public virtual void OnQueryCancel(CancelEventArgs e)
        {
        }
    }

    /// <summary>
    /// A page inside the wizard (not the first or the last): a white header band with the page's
    /// Title and SubTitle above the page's own controls.
    /// </summary>
    public class InternalWizardPage : WizardPage
    {
        private readonly Panel panelHeader;
        private readonly Label labelTitle;
        private readonly Label labelSubTitle;

        public InternalWizardPage()
        {
            panelHeader = new Panel();
            labelTitle = new Label();
            labelSubTitle = new Label();

            labelTitle.Font = new Font(SystemFonts.DialogFont, FontStyle.Bold);
            labelTitle.Location = new Point(20, 10);
            labelTitle.Size = new Size(440, 18);
            labelSubTitle.Location = new Point(40, 30);
            labelSubTitle.Size = new Size(420, 30);

            panelHeader.BackColor = SystemColors.Window;
            panelHeader.Dock = DockStyle.Top;
            panelHeader.Height = 64;
            panelHeader.Controls.Add(labelTitle);
            panelHeader.Controls.Add(labelSubTitle);

            Label line = new Label();
            line.BorderStyle = BorderStyle.Fixed3D;
            line.Dock = DockStyle.Bottom;
            line.Height = 2;
            panelHeader.Controls.Add(line);

            Controls.Add(panelHeader);
        }

        [Category("Wizard")]
        public string Title
        {
            get { return labelTitle.Text; }
            set { labelTitle.Text = value; }
        }

        [Category("Wizard")]
        public string SubTitle
        {
            get { return labelSubTitle.Text; }
            set { labelSubTitle.Text = value; }
        }
    }
}
