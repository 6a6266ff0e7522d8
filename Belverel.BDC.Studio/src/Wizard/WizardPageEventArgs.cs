using System.ComponentModel;

namespace Belverel.BDC.Wizard
{
    /// <summary>
    /// Event Args for the WizardPage Change Event.
    /// </summary>
    public class WizardPageEventArgs : CancelEventArgs
    {
        private string newPage;

        public string NewPage
        {
            get { return newPage; }
            set
            {
                // Assigning the same page name again leaves the field as it is. Cancel comes from
                // CancelEventArgs, so handlers can stop the page change.
                if (newPage != value)
                {
                    newPage = value;
                }
            }
        }
    }
}
