/*
 * Chooses the output file for a settings writer. A name already returned by cd7fy is reused;
 * otherwise the user picks one in a save dialog.
 */
using System.Windows.Forms;

internal sealed class SaveFileAction : ExecutionStep
{
    public SaveFileAction()
    {
    }

    public override ActionResult Execute(ISettingsWriter writer)
    {
        if (!string.IsNullOrEmpty(writer.cd7fy()))
        {
            writer.SetFileName(writer.cd7fy());
            return ActionResult.e;
        }
        using (SaveFileDialog dialog = new SaveFileDialog())
        {
            dialog.Filter = StringLookup.o(-85491246);
            dialog.CheckPathExists = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                writer.SetFileName(dialog.FileName);
                return ActionResult.e;
            }
        }
        // Cancelling the dialog returns d instead of e.
        return ActionResult.d;
    }
}
