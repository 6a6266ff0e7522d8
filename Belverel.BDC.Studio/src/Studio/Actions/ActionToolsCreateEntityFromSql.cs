using System.Windows.Forms;
using Belverel.BDC.Studio.Wizards.AddEntity;

namespace Belverel.BDC.Studio.Actions
{
    /// <summary>
    /// Runs the entity wizard on a custom SQL query and puts the new entity on the canvas.
    /// </summary>
    class ActionToolsCreateEntityFromSql : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (AddEntityWizard wiz = new AddEntityWizard())
            {
                if (wiz.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    AddEntityController c = wiz.SharedData as AddEntityController;

                    if (c != null && c.Entity != null)
                    {
                        state.Canvas.AddToCanvasDirect(c.Entity);
                        state.UpdateApplicationStatus();
                        return UIActionResult.Success;
                    }
                }
            }
            return UIActionResult.Failure;
        }
    }
}
