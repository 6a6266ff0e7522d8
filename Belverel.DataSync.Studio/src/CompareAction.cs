/*
 * Starts a data compare from the UI. It needs both a source reader and a destination reader, and a
 * schema with at least one unique column. It collects the readers, lookups and calculated columns
 * from the shared SyncSettings instance, builds a DataCompare and a ProjectTraceWriter, and hands
 * them all to the base class.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Actions;

internal sealed class CompareAction : CompareActionBase
{
  public CompareAction()
  {
  }

  public override ActionResult2 Execute(IUIContext context)
  {
    // Without both readers the action stops quietly: it reports Handled and shows no message.
    if (SyncSettings.GetInstance().GetSourceReader() == null || SyncSettings.GetInstance().GetDestinationReader() == null)
      return ActionResult2.Handled;
    DataSchema dataSchema = context.GetDataSchema(false);
    // Rows can only be matched on unique columns, so the user is told and nothing runs when the
    // schema has none.
    if (dataSchema.GetUniqueColumns().Count == 0)
    {
      MessageBox.Show((IWin32Window) context.MainForm, StringLookup.o(-85459642), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      return ActionResult2.Handled;
    }
    IDataSourceReader sourceReader = SyncSettings.GetInstance().GetSourceReader();
    IDataSourceReader destinationReader = SyncSettings.GetInstance().GetDestinationReader();
    ICollection<DataLookup> lookups = SyncSettings.GetInstance().GetLookups();
    ICollection<DataCalculatedColumn> calculatedColumns = SyncSettings.GetInstance().GetCalculatedColumns();
    ITraceWriter traceWriter = new ProjectTraceWriter();
    DataCompare dataCompare = new DataCompare(sourceReader, destinationReader);
    return this.o(context, dataSchema, calculatedColumns, lookups, sourceReader, destinationReader, context.GetSourceTransformCode(), (string) null, dataCompare, traceWriter);
  }
}
