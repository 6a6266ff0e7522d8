/*
 * Asks for a target file, then writes one XML document with a "benchlink" root. The root holds set
 * options naming the solution file and a tasks list with one task per DataSyncStepHandler step.
 * Other step types are skipped and don't use up a task number. Each task embeds its step's
 * configuration XML as escaped text.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

// ReSharper disable once CheckNamespace
internal sealed class SolutionExportAction : UiAction
{
    public SolutionExportAction()
    {
    }

    /// <summary>
    /// Writes the solution's sync steps to an XML file the user picks. DataUpdated is returned only
    /// if writing succeeds, because export_XML passes its errors on to the caller.
    /// </summary>
    public override ActionResult Execute(IUIContext context)
    {
        using (SaveFileDialog saveFileDialog = new SaveFileDialog())
        {

            saveFileDialog.Filter = "XML Files (*.XML)|*.XML";
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.Title = "Save DataSync to XML Configuration File";

            if (saveFileDialog.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                export_XML(saveFileDialog.FileName, context.Solution);
                return ActionResult.DataUpdated;
            }
        }   

        return ActionResult.NoAction;
    }

    private void export_XML(string filename, Solution solution)
    {
        // An existing file is deleted before writing starts. If writing then fails, only a partial
        // new file remains.
        if (File.Exists(filename))
        {
            File.Delete(filename);
        }

        
#pragma warning disable CA5369
        XmlTextWriter textWriter = null;
        try
        {
            // new UTF8Encoding() emits no byte-order mark.
            textWriter = new XmlTextWriter(filename, new UTF8Encoding());
            // ReSharper disable once AssignNullToNotNullAttribute
            textWriter.Formatting = Formatting.Indented;
            textWriter.WriteStartDocument();
            textWriter.WriteStartElement("benchlink");
            textWriter.WriteStartElement("setoptions");
            textWriter.WriteElementString("setname", Path.GetFileNameWithoutExtension(solution.SolutionFileName));
            textWriter.WriteStartElement("tasks");

            // Numbering starts at 1 and counts only sync steps, so steps [sync, other, sync] get
            // task ids 1 and 2.
            int taskId = 0;

            foreach (IStepHandler stepHandler in solution.Steps)
            {
                if (stepHandler is DataSyncStepHandler)
                {
                    taskId++;
                    textWriter.WriteStartElement("task");
                    textWriter.WriteElementString("taskid", taskId.ToString());
                    textWriter.WriteElementString("setname", stepHandler.Name);
                    textWriter.WriteElementString("tasktype", "Sync");
                    // runcondition is always "OnAnyOutcome". The step's own RunCondition goes into
                    // "outcome" as its integer value.
                    textWriter.WriteElementString("runcondition", "OnAnyOutcome");
                    textWriter.WriteElementString("outcome", ((int)stepHandler.RunCondition).ToString());

                    textWriter.WriteElementString("taskid", taskId.ToString());

                    textWriter.WriteStartElement("taskproperties");
                    
                    var doc = new XmlDocument {XmlResolver = null};
                    // External resolution is off. If the configuration fails to load, the export
                    // stops and the error reaches the caller.
                    doc.Load(stepHandler.ConfigurationData);
                    // WriteString escapes markup, so "<a/>" is written as "&lt;a/&gt;" text rather
                    // than as child elements.
                    textWriter.WriteString(doc.DocumentElement.OuterXml);
                    
                    textWriter.WriteEndElement();

                    // Fixed values. bool.ToString() writes "False" and "True" with capital
                    // letters.
                    textWriter.WriteElementString("taskdelaytype", 2.ToString());
                    textWriter.WriteElementString("enabled", false.ToString());
                    textWriter.WriteElementString("islockable", true.ToString());
                    textWriter.WriteEndElement(); 
                
                }
            
            }

            // Closes tasks, setoptions and benchlink, in that order.
            textWriter.WriteEndElement();
            textWriter.WriteEndElement();
            textWriter.WriteEndElement();
            textWriter.WriteEndDocument();
        }
        catch (SystemException)
        {
            throw;
        }
        finally
        {
            // Closes the file handle even after a failure, leaving whatever was written so far on
            // disk.
            if (textWriter != null)
            {
                textWriter.Close();
            }
        }
#pragma warning restore CA5369
    }
}
