/*
 * Writes an empty XML dataset file that carries the schema of the wizard's chosen data source,
 * then loads an XML dataset reader for that file as the destination. The action stops early when
 * no source data is loaded.
 */
using System;
using System.Data;
using System.Xml;
using Belverel.DataSync.Studio.Wizards.CreateXmlDataSet;
using Belverel.DataSync.Studio.Properties;

using Belverel.DataSync.Engine;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateXmlDataSet : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, String.Format("To create a Xml DataSet you must first load your data source into Data Source (A)."), Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return UIActionResult.Failure;
            }

            using (var wizard = new CreateXmlDataSetWizard(state.GetDataSchema(true)))
            {
                if (wizard.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // The controller holds the chosen data source and the file location from the
                    // wizard.
                    var command = (CreateXmlDataSetController)wizard.SharedData;

                    // Table from the chosen data source; only its structure is used below, and
                    // both tables are disposed at the end of their using blocks.
                    using (var sourceData = command.Datasource.GetDataTable())
                    {
                        using (var emptySource = sourceData.AsDataTableSchema())
                        {
                            // WriteSchema embeds the XSD schema in the file, so the reader can
                            // recover column types from the file alone.
                            emptySource.WriteXml(command.Location, XmlWriteMode.WriteSchema);

                            // The reader only needs the file path; it reads the structure written
                            // just above.
                            var xmldataSourceReader = new Providers.XmlDataSet.XmlDataSetSourceReader()
                            {
                                FileName = command.Location,
                            };

                            state.LoadDataDestination(xmldataSourceReader);

                            return UIActionResult.Success;
                        }
                    }
                }
            }

            return UIActionResult.Failure;
        }
    }
}
