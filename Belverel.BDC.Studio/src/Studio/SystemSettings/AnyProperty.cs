using System.Windows.Forms;

namespace Belverel.BDC.Studio.SystemSettings
{
    /// <summary>
    /// A page of the system properties dialog: it shows part of the current project's settings
    /// (Load) and writes the user's changes back (Save).
    /// </summary>
    public class AnyProperty : UserControl
    {
        public virtual void Load(Project currentProject)
        {
        }

        public virtual void Save(Project currentProject)
        {
        }
    }
}
