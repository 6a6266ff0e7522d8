/*
 * Runs the auto-mapping command: when both the project's source and destination data are set, it
 * asks for options in the FAutoMapper dialog and, on OK, builds a suggested map from both default
 * schemas through AutoMap and hands it to the UI context with LoadMap.
 */
using Belverel.DataSync.Studio.AutoMapper;
using EventHandler = System.EventHandler;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionAutoMapper : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            var sourceData = Project.Current.SourceData;
            var destData = Project.Current.DestData;

            // If either side is missing or the dialog is cancelled, nothing is loaded, yet the
            // action still reports Success.
            if (sourceData != null && destData != null)
            {
                using (FAutoMapper inputForm = new FAutoMapper())
                {
                    if (inputForm.ShowDialog(state.MainForm) == System.Windows.Forms.DialogResult.OK)
                    {
                        state.MainForm.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                        try
                        {
                            var sourceSchema = sourceData.GetDefaultDataSchema(true);
                            var targetSchema = destData.GetDefaultDataSchema(true);

                            state.LoadMap(AutoMap.GetAutoMappedSchema(sourceData, sourceSchema, destData, targetSchema, new AutoMapOptions() { IncludeNullColumns = inputForm.IncludeOnlyNull, IncludeSameDataColumns = inputForm.IncludeSameData }));
                        }
                        finally
                        {
                            // This runs in finally, so a failing schema read or mapping still
                            // returns the cursor to normal.
                            state.MainForm.Cursor = System.Windows.Forms.Cursors.Default;
                        }
                    }
                }   
            }

            return UIActionResult.Success;
        }
    }
}
