using Belverel.BDC.Wizard;

namespace Belverel.BDC.Studio.Wizards.AddEntity
{
    /// <summary>
    /// Base of the entity wizard's pages: the shared data is the wizard's AddEntityController.
    /// </summary>
    public class AddEntityInternalWizardPage : InternalWizardPage
    {
        protected new AddEntityController SharedData
        {
            get { return base.SharedData as AddEntityController; }
        }
    }
}
