// Stand-in for Crownwood.DotNetMagic.Forms.WizardDialog of the commercial DotNetMagic library (not
// served by any registry). A real WinForms dialog hosting a WizardControl: its page enter/leave and
// Next events call the overridable methods, Finish closes with OK and Cancel with Cancel, and in
// Steps mode the caption follows the wizard's "Step n of m" title.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;

namespace Crownwood.DotNetMagic.Forms
{
    public class WizardDialog : Form
    {
        public enum TitleModes
        {
            None,
            Title,
            SubTitle,
            TitleAndSubTitle,
            Steps
        }

        protected WizardControl wizardControl;
        private TitleModes _titleMode = TitleModes.None;

        public WizardDialog()
        {
            wizardControl = new WizardControl();
            wizardControl.Dock = DockStyle.Fill;
            wizardControl.WizardPageEnter += delegate (WizardPage wp, WizardControl wc) { OnWizardPageEnter(wp, wc); };
            wizardControl.WizardPageLeave += delegate (WizardPage wp, WizardControl wc) { OnWizardPageLeave(wp, wc); };
            wizardControl.NextClick += delegate (object sender, CancelEventArgs e) { OnNextClick(sender, e); };
            wizardControl.BackClick += delegate (object sender, CancelEventArgs e) { OnBackClick(sender, e); };
            wizardControl.FinishClick += delegate (object sender, EventArgs e) { OnFinishClick(sender, e); };
            wizardControl.CancelClick += delegate (object sender, EventArgs e) { OnCancelClick(sender, e); };
            wizardControl.WizardCaptionTitleChanged += delegate (object sender, EventArgs e) { OnWizardCaptionTitleChanged(sender, e); };
            Controls.Add(wizardControl);
        }

        public WizardControl WizardControl { get { return wizardControl; } }

        public TitleModes TitleMode
        {
            get { return _titleMode; }
            set { _titleMode = value; wizardControl.ShowSteps = value == TitleModes.Steps; }
        }

        protected virtual void OnWizardPageEnter(WizardPage wp, WizardControl wc) { }

        protected virtual void OnWizardPageLeave(WizardPage wp, WizardControl wc) { }

        protected virtual void OnNextClick(object sender, CancelEventArgs e) { }

        protected virtual void OnBackClick(object sender, CancelEventArgs e) { }

        protected virtual void OnFinishClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        protected virtual void OnCancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected virtual void OnWizardCaptionTitleChanged(object sender, EventArgs e)
        {
            Text = wizardControl.CaptionTitle;
        }
    }
}
