/*
 * Starts a B-to-A comparison with the same checks as the A-to-B action, and also refuses schemas
 * with dynamic or lookup columns; it then passes DestData as the first reader and SourceData as
 * the second to DoCompare.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Properties;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionCompareDataBA : ActionCompareData
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if( ValidateLicense(state) == UIActionResult.Failure)
                return UIActionResult.Failure;

		    if (Project.Current.SourceData == null || Project.Current.DestData == null)
		        return UIActionResult.Failure;

            var schema = state.GetDataSchema(false);

            if(schema.GetUniqueColumns().Count == 0)
		    {
                MessageBox.Show(state.MainForm, "You must define at least 1 Key Column", Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return UIActionResult.Failure;
		    }

            // Either kind of column rules out the B-to-A direction, with an error message shown
            // before any loading.
            if (schema.HasDynamicColumns() || schema.HasLookupColumns())
            {
                MessageBox.Show(state.MainForm, "Projects with Dynamic Columns or Lookup Columns can only be compared from A to B.", Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return UIActionResult.Failure;
            }

            IDataSourceReader ds_1 = Project.Current.DestData;
            IDataSourceReader ds_2 = Project.Current.SourceData;

            ICollection<DataLookup> Lookups = Project.Current.Lookups;
            ICollection<DataCalculatedColumn> CalculatedColumns = Project.Current.CalculatedColumns;
            ITraceWriter trace = new ProjectTraceWriter();
            DataCompare dc = new DataCompare(ds_1, ds_2);

            // The source transform code goes in the target position, so it is still applied to
            // SourceData, which here is the second reader.
            return DoCompare(state, schema, CalculatedColumns, Lookups, ds_1, ds_2, null, state.GetSourceTransformCode(), dc, trace);               
        }
    }
}
