/*
 * On explicit disposal, the editor empties its project assembly references and then disposes its
 * designer components.
 */
using System.Windows.Forms;
using Belverel.DataSync.Studio.Actions;

internal sealed partial class ToolboxEditorControl : UserControl
{
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // This needs the null check because _projectAssembly is only created once
            // SetDocumentText receives non-blank text.
            _projectAssembly?.AssemblyReferences.Clear();

            if (components != null)
            {
                components.Dispose();
            }
        }

        base.Dispose(disposing);
    }
}
