using System.Windows.Forms;
using Belverel.DataSync.Addin.Installer.Pages;
using Belverel.DataSync.Wizard;
using Belverel.Console.Web.Installer;
using System;

namespace Belverel.DataSync.Addin.Installer
{
    /// <summary>
    /// Main Program Wizard
    /// </summary>
    public partial class FUnInstallWizard : WizardSheet
    {
        /// <summary>
        /// Construct a new instance of the Wizard.
        /// </summary>
        public FUnInstallWizard()
        {
            // Do Init
            InitializeComponent();
            // Guid.Empty means no add-in was chosen on the command line.
            UIFontHelper.SetFont(this);
            
            // Setup All Pages - With Guid.Empty
            SetupPages(Guid.Empty);
        }

        /// <summary>
        /// addId is the add-in to remove, handed to the pages through the shared controller.
        /// </summary>
        public FUnInstallWizard(Guid addId)
        {
            // Do Init
            InitializeComponent();
            UIFontHelper.SetFont(this);

            // Setup All Pages
            SetupPages(addId);
        }

        /// <summary>
        /// Same cleanup as the install wizard: deletes the controller's temp work directory, which
        /// the constructor creates even for uninstall.
        /// </summary>
        void FInstallWizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (SharedData != null && SharedData.GetType() == typeof(InstallController))
            {
                ((InstallController)SharedData).CleanUp();
            }
        }
 
        private void SetupPages(Guid id)
        {
            // The close handler is attached here because both constructors pass through this
            // method.
            this.FormClosed += new FormClosedEventHandler(FInstallWizard_FormClosed);
            
            // Setup this shared data object.
            this.SharedData = new InstallController();
            
            // Send the GUID for uninstall.
            ((InstallController)this.SharedData).ID = id;

            // Setup the pages.
            this.Pages.Add(new UnInstallPageStart());
            // Page order sets the step order in the wizard.
            this.Pages.Add(new UnInstallAddInPage());
        }
    }
}
