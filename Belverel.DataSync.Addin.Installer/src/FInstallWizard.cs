/*
 * Builds the install wizard form. After designer setup and the font, it hooks form closing and
 * then creates one InstallController as the wizard's SharedData before adding the start page and
 * the file page, so the pages find the controller there. On close, CleanUp removes the
 * controller's temp work directory.
 */
using System.Windows.Forms;
using Belverel.DataSync.Addin.Installer.Pages;
using Belverel.DataSync.Wizard;
using Belverel.Console.Web.Installer;

namespace Belverel.DataSync.Addin.Installer
{
    /// <summary>
    /// Main Program Wizard
    /// </summary>
    public partial class FInstallWizard : WizardSheet
    {
        /// <summary>
        /// Construct a new instance of the Wizard.
        /// </summary>
        public FInstallWizard()
        {
            // Do Init
            InitializeComponent();
            UIFontHelper.SetFont(this);
            this.FormClosed += new FormClosedEventHandler(FInstallWizard_FormClosed);
            SetupPages();
        }

        void FInstallWizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The exact type check skips cleanup when SharedData holds anything other than an
            // InstallController, including a subclass of it.
            if (SharedData != null && SharedData.GetType() == typeof(InstallController))
            {
                ((InstallController)SharedData).CleanUp();
            }
        }
 
        /// <summary>
        /// Setup all the Pages.
        /// </summary>
        private void SetupPages()
        {
            this.SharedData = new InstallController();

            this.Pages.Add(new InstallPageStart());
            this.Pages.Add(new InstallFilePage());
        }
    }
}
