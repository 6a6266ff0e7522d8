/*
 * Lets the user choose a .json path and writes the store's contents there as indented JSON through
 * Json.NET. Any exception from the dialog, the file or serialization is shown in an error message
 * box instead of propagating.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionPreviewJson
    {          
        public void WriteFile(DataTableStore dt)
        {
            try
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.CheckPathExists = true;                
                    dialog.FileName = "Export.json";
                    dialog.Filter = "Json Documents (*.json)|*.json";
                    
                    // Cancelling the dialog writes nothing and shows no message.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        using (var writer = new StreamWriter(dialog.FileName))
                        {
                            using (JsonTextWriter jwriter = new JsonTextWriter(writer))
                            {
                                jwriter.Formatting = Formatting.Indented;
                                // DateTime values are written as ISO 8601 strings.
                                jwriter.DateFormatHandling = DateFormatHandling.IsoDateFormat;
                                var serializer = new JsonSerializer();
                                // The store is serialized as a DataTable, which Json.NET writes as
                                // an array of row objects keyed by column name.
                                serializer.Serialize(jwriter, dt.AsDataTable());
                                jwriter.Flush();
                            }                            
                        }
                    }
                }                             
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }          
    }
}
