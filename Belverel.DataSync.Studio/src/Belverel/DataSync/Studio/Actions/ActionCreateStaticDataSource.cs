/*
 * Builds an in-memory static data source with one column for each column of the Data Source (A)
 * schema, named and typed to match, and loads it as the destination. Without loaded source data,
 * it shows a message and stops.
 */
using System;
using Belverel.DataSync.Studio.Properties;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateStaticDataSource : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, String.Format("To create a Static Datasource you must first load your data source into Data Source (A)."), Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return UIActionResult.Failure;
            }

            var source = new Providers.Static.StaticDataSourceReader();

            // Each map entry uses its A-side display name and the string form of its DataType; no
            // rows are added.
            foreach (var dataschemaitem in state.GetDataSchema(true).Map)
            {
                source.Columns.Add(new Providers.Static.StaticColumnProperty() {Name = dataschemaitem.ColumnDisplayNameA, DataType = dataschemaitem.DataType.ToString()});
            }

            state.LoadDataDestination(source);

            return UIActionResult.Success;
        }
    }
}
