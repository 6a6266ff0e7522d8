/*
 * Builds an empty destination whose columns copy the current schema map, so the loaded source can
 * be paired with a target that holds no data. When no source reader is loaded, it shows a message
 * box and returns Error instead.
 */
using System.Windows.Forms;
using Belverel.DataSync.Providers.Null;
using Belverel.DataSync.Studio.Actions;

internal sealed class CreateEmptyDestinationAction : ActionBase
{
    public CreateEmptyDestinationAction()
    {
    }

    public override ActionResult2 Execute(IUIContext ui)
    {
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(ui.MainForm, StringLookup.Get(-85462109), Resources2.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return ActionResult2.Error;
        }

        var target = new NullDataSourceReader();

        // Each map entry becomes one column, named by its ColumnDisplayNameA, with the data type
        // stored as its string name and AllowNull copied.
        foreach (var map in ui.GetDataSchema(true).Map)
        {
            target.Columns.Add(new NullColumnProperty
            {
                Name = map.ColumnDisplayNameA,
                DataType = map.DataType.ToString(),
                AllowNull = map.AllowNull,
            });
        }

        ui.LoadDataDestination(target);
        return ActionResult2.Undefined;
    }
}
