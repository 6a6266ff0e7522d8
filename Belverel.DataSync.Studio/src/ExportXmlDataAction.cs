/*
 * Lets the user pick a schema and file name in the schema editor and writes that schema's table
 * layout to the XML file. It then loads the file back as the data destination through an
 * XmlDataSetSourceReader. It cancels if no source reader is set or the editor isn't confirmed.
 */
using System.Data;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Providers.XmlDataSet;
using Belverel.DataSync.Studio.Actions;

internal sealed class ExportXmlDataAction : ActionBase
{
 public ExportXmlDataAction()
 {
 }

 public override ActionResult2 Execute(IUIContext context)
 {
  if (SyncSettings.GetInstance().GetSourceReader() == null)
  {
   MessageBox.Show(context.MainForm, StringLookup.o(-85464325), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
   return ActionResult2.Cancel;
  }
  using (SchemaEditorForm editor = new SchemaEditorForm(context.GetDataSchema(true)))
  {
   if (editor.ShowDialog(context.MainForm) == DialogResult.OK)
   {
    // The cast throws if akn returns anything other than a SchemaSelection.
    SchemaSelection selection = (SchemaSelection)editor.akn();

    using (DataTableStore dataTable = selection.GetSchema().GetDataTable())
    {
     using (DataTable schema = dataTable.AsDataTableSchema())
     {
      // WriteSchema puts the inline schema into the file together with the table.
      schema.WriteXml(selection.GetName(), XmlWriteMode.WriteSchema);
      XmlDataSetSourceReader sourceReader = new XmlDataSetSourceReader()
      {
       FileName = selection.GetName()
      };
      context.LoadDataDestination(sourceReader);

      return ActionResult2.Success;
     }
    }
   }
  }
  return ActionResult2.Cancel;
 }
}
