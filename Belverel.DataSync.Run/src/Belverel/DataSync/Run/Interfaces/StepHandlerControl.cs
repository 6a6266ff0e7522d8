/*
 * Base WinForms control returned by handlers' GetConfigurationUI; its handler constructor ignores
 * the handler, and its virtual SaveChanges does nothing here.
 */
using System.Windows.Forms;

namespace Belverel.DataSync.Run.Interfaces
{
    public class StepHandlerControl : UserControl
    {
        public StepHandlerControl()
        {
        }

        public StepHandlerControl(IStepHandler handler) : this()
        {
        }

        public virtual void SaveChanges(IStepHandler handler)
        {
        }
    }
}
