/*
 * Edits a project stored as XML by launching the application on a temporary copy and reading the
 * file back when that process exits. The editor seeds the form with the current value and returns
 * the new XML only when the form closes with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Belverel.DataSync;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Analysis.TypeEditors
{
    internal class DataSyncProjectEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (var f = new FDataSyncProject())
            {
                if (value != null && value is string)
                {
                    f.ProjectXml = value.ToString();
                }

                // Cancelling returns the original value, so the property is unchanged.
                if (f.ShowDialog() == DialogResult.OK)
                {
                    return f.ProjectXml;           
                }
            }

            return value;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }

    public partial class FDataSyncProject : Form
    {
        /// <summary>
        /// The launched process; its Exited event drives the form's second phase.
        /// </summary>
        private Process _process;

        /// <summary>
        /// Defaults to an empty project element so the first launch has a file to open.
        /// </summary>
        public string ProjectXml { get; set; }
        public string ProjectFileName { get; set; }

        public FDataSyncProject()
        {
            InitializeComponent();
            UIFontHelper.SetFont(this);

            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            // Set Default Xml
            ProjectXml = "<Project />";

        }

        /// <summary>
        /// An empty ProjectFileName marks the first phase, which writes the XML to a temp file
        /// named with a new GUID and starts this executable on it. Any later click, or the process
        /// exiting, reads the file back, deletes it and closes the form with OK.
        /// </summary>
        private void buttonOpenDataSync_Click(object sender, EventArgs e)
        {
            // Exited can be raised off the UI thread, so the call is re-sent through Invoke before
            // touching the form.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<object, EventArgs>(buttonOpenDataSync_Click), new object[] { sender, e });
                return;
            }

            if (string.IsNullOrEmpty(ProjectFileName))
            {
                ProjectFileName = Path.Combine(Utility.GetTempPath(), string.Format("{0}.dsprj", Guid.NewGuid()));
                File.WriteAllText(ProjectFileName, ProjectXml);
                _process = Process.Start(Application.ExecutablePath, ProjectFileName);
                _process.EnableRaisingEvents = true;
                _process.Exited += new EventHandler((a,b)=> { this.buttonOpenDataSync_Click(a,b); });
                this.buttonOpenDataSync.Text = "Import Data Sync Project";
            }
            else
            {
                // A missing file leaves ProjectXml as it was, and a failed delete is ignored so
                // the import still completes.
                if (File.Exists(ProjectFileName))
                {
                    ProjectXml = File.ReadAllText(ProjectFileName);
                    try
                    {
                        File.Delete(ProjectFileName);
                    }
                    catch (IOException)
                    {
                    }
                }

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }
    }
}
