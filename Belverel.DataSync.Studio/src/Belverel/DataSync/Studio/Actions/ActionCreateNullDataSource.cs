/*
 * Creates an empty destination with the current source's columns: one NullColumnProperty per map
 * entry, named by its A-side display name and typed by the type's string form (e.g. System.Int32),
 * then loads it as the destination. A source must be loaded first.
 */
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Null;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateNullDataSource : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {

                System.Windows.Forms.MessageBox.Show(state.MainForm, @"To create an Null/Empty Datasource you must first load your data source into Data Source (A).", Properties.Resources.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                return UIActionResult.Failure;
            }

            NullDataSourceReader instance = new NullDataSourceReader();

            foreach (var item in state.GetDataSchema(true).Map)
            {
                instance.Columns.Add(new NullColumnProperty { Name = item.ColumnDisplayNameA, DataType = item.DataType.ToString() });
            }
            
            state.LoadDataDestination(instance);

            return UIActionResult.Success;
        }
    }
}
