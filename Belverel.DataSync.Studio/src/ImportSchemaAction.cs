/*
 * Builds the destination from the current schema: after checking that a source reader exists, it
 * turns each schema entry into a column of a static reader and loads that reader as the data
 * destination.
 */
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Providers.Static;
using Belverel.DataSync.Studio.Actions;

internal sealed class ImportSchemaAction : ActionBase
{
    public ImportSchemaAction()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        // Without a source reader, the user sees a message box and the action fails before any
        // schema is read.
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(context.MainForm, StringLookup.o(-85463784), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return ActionResult2.Fail;
        }

        var staticReader = new StaticDataSourceReader();
        foreach (DataSchemaItem schema in context.GetDataSchema(true).Map)
        {
            // Each entry keeps its display name, and its data type is stored as the type's
            // ToString text.
            staticReader.Columns.Add(new StaticColumnProperty { Name = schema.ColumnDisplayNameA, DataType = schema.DataType.ToString() });
        }

        context.LoadDataDestination(staticReader);
        return ActionResult2.Ok;
    }
}
