/*
 * Step that lets the user pick a file and passes its path to the settings writer. It returns
 * Success only when the dialog returns OK, and Cancel for any other result.
 */
using System.Windows.Forms;

internal sealed class OpenFileAction : ExecutionStep
{
    public OpenFileAction()
    {
    }

    public override ActionResult Execute(ISettingsWriter writer)
    {
        using (OpenFileDialog openFileDialog = new OpenFileDialog())
        {
            openFileDialog.Filter = StringLookup.o(-85491246);
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                writer.SetPath(openFileDialog.FileName);
                return ActionResult.Success;
            }
        }

        return ActionResult.Cancel;
    }
}
