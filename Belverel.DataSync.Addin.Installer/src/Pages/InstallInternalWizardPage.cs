using System.Windows.Forms;
using System.Xml.Serialization;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Addin.Installer.Pages
{
    /// <summary>
    /// Wizard Internal Page Class.
    /// </summary>
    public partial class InstallInternalWizardPage : InternalWizardPage
    {
        /// <summary>
        /// Shared Data
        /// </summary>
        protected InstallController SharedData
        {
            // Throws if SharedData holds another type, and fails while the page has no parent
            // WizardSheet.
            get
            {
                return (InstallController)Wizard.SharedData;
            }
        }

        /// <summary>
        /// Returns the Form.
        /// </summary>
        protected WizardSheet Wizard
        {
            // Null until the page is hosted in a WizardSheet.
            get { return this.ParentForm as WizardSheet; }
        }
    }
}
