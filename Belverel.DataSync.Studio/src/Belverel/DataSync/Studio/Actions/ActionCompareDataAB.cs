/*
 * Starts an A-to-B comparison: after the license check it needs both project data sources loaded
 * and at least one key column in the schema, and it returns Failure when either check fails.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Properties;

namespace Belverel.DataSync.Studio.Actions
{
	class ActionCompareDataAB : ActionCompareData
	{
	    public override UIActionResult ExecuteAppAction(IUIContext state)
	    {
            if( ValidateLicense(state) == UIActionResult.Failure)
                return UIActionResult.Failure;

		    if (Project.Current.SourceData == null || Project.Current.DestData == null)
		        return UIActionResult.Failure;

			var schema = state.GetDataSchema(false);

            // An empty set of unique columns stops the compare before either reader is touched.
            if (schema.GetUniqueColumns().Count == 0)
		    {
                MessageBox.Show(state.MainForm, "You must define at least 1 Key Column", Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return UIActionResult.Failure;
		    }

            IDataSourceReader ds_1 = Project.Current.SourceData;
            IDataSourceReader ds_2 = Project.Current.DestData;

            ICollection<DataLookup> Lookups = Project.Current.Lookups;
            ICollection<DataCalculatedColumn> CalculatedColumns = Project.Current.CalculatedColumns;
            ITraceWriter trace = new ProjectTraceWriter();
            DataCompare dc = new DataCompare(ds_1, ds_2);

            // The project's SourceData is the first reader and gets the source transform code; no
            // target transform code is passed, so side B is loaded without one.
            return DoCompare(state, schema, CalculatedColumns, Lookups, ds_1, ds_2, state.GetSourceTransformCode(), null, dc, trace);
	    }
	}
}
