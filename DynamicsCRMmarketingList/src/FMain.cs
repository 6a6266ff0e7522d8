/*
 * Builds a set of data sync project files for importing a marketing list into a CRM system, plus a
 * run file that chains them together. The user enters a list name, a source file and CRM
 * connection settings, and can choose whether the list should be created when it is missing. The
 * generate handler validates these inputs and asks FOutput for an output folder and solution name.
 * It then calls one generator per project; each generator loads an embedded XML template,
 * overwrites the Value attributes of known parameters through XPath, and returns the XML as text.
 * The handler writes each result to disk, collects the step files in order and passes them to
 * GenerateDataSyncRunFile.
 */
namespace DynamicsCRMmarketingList
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using DynamicsCRMtoSQLQuickStart;

    /// <summary>
    /// Dynamics CRM Marketing List Loader.
    /// </summary>
    public partial class FMain : Form
    {
        /// <summary>
        /// Each name is used twice: as the suffix of the embedded template resource name and as the
        /// file name written to the output folder. Renaming one therefore also requires renaming
        /// the matching embedded resource.
        /// </summary>
        private static string CREATEMARKETINGLIST = "Create Marketing List if Required.dsprj";
        private static string LISTSOURCEPROJETCNAME = "Marketing List File Source.dsprj";
        private static string CREATECONTACTSPROJETCNAME = "Create Unknown Contacts.dsprj";
        private static string ADDCONTCTSASMEMBERSPROJETCNAME = "Add the Contacts to the Marketing List.dsprj";

        /// <summary>
        /// Initializes a new instance of the <see cref="FMain" /> class.
        /// </summary>
        public FMain()
        {
            // The designer must create the controls first, because SetUp runs after this and may
            // touch them.
            this.InitializeComponent();
            this.SetUp();
        }

        /// <summary>
        /// Sets up.
        /// </summary>
        public void SetUp()
        {
        }

        /// <summary>
        /// Validates the marketing list settings.
        /// </summary>
        /// <returns></returns>
        private bool ValidateSource()
        {
            // Only the list name is checked here; an empty source file path still passes.
            if (string.IsNullOrEmpty(this.txtMarketingListName.Text))
                return false;

            return true;
        }

        /// <summary>
        /// Validates the CRM server settings.
        /// </summary>
        /// <returns></returns>
        private bool ValidateTarget()
        {
            // Each of these four connection settings must be non-empty, and the authentication
            // provider is not checked. A false result makes the generate handler return silently,
            // without any message.
            if (string.IsNullOrEmpty(this.crmServerControl.CRMServerUrl))
                return false;

            if (string.IsNullOrEmpty(this.crmServerControl.CRMUsername))
                return false;

            if (string.IsNullOrEmpty(this.crmServerControl.CRMPassword))
                return false;

            if (string.IsNullOrEmpty(this.crmServerControl.CRMOrganisationName))
                return false;

            return true;
        }

        /// <summary>
        /// Handles the Click event of the btnBrowse control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog once the path has been read.
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                fileDialog.InitialDirectory = Environment.CurrentDirectory;

                // Only OK updates the text box, so cancelling keeps any path entered earlier.
                if (fileDialog.ShowDialog(this) == DialogResult.OK)
                    this.txtSourceFIleName.Text = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Generates the create marketing list project.
        /// </summary>
        /// <returns></returns>
        private string GenerateCreateListSourceFile()
        {
            Assembly a = Assembly.GetExecutingAssembly();
            // The resource name is the project's template namespace followed by the constant. If
            // no resource has that name, the stream is null and the StreamReader constructor
            // throws.
            StreamReader r = new StreamReader(a.GetManifestResourceStream(string.Format("DynamicsCRMmarketingList.Templates.{0}", CREATEMARKETINGLIST)));
            XmlDocument doc = new XmlDocument();
            doc.Load(r);

            XmlNode n = null;

            // The XPath targets the Value attribute of the named Parameter under the destination
            // data source. Setting InnerText on that attribute replaces its value. When the
            // template has no such parameter, n is null and the template value is left as it is.
            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='CrmServerUrl']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMServerUrl;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Organisation']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMOrganisationName;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='CrmAuthenticationProvider']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMAuthenticationProvider;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Username']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMUsername;

            // Domain is always cleared, whatever the template held.
            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Domain']/@Value");

            if (n != null)
                n.InnerText = string.Empty;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Password']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMPassword;

            // This is the only value written to the source side of this template. It tells the
            // project which list to create.
            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='MarketingListName']/@Value");

            if (n != null)
                n.InnerText = this.txtMarketingListName.Text;

            // XmlDocument escapes special characters in the values set above when it serialises
            // the document to this string.
            return doc.OuterXml;
        }

        /// <summary>
        /// Generates the marketing list source.
        /// </summary>
        /// <returns></returns>
        private string GenerateSourceFile(string listName)
        {
            Assembly a = Assembly.GetExecutingAssembly();
            StreamReader r = new StreamReader(a.GetManifestResourceStream(string.Format("DynamicsCRMmarketingList.Templates.{0}", LISTSOURCEPROJETCNAME)));
            XmlDocument doc = new XmlDocument();
            doc.Load(r);

            XmlNode n = null;

            // Only the file path is set through XPath here; the list name is inserted afterwards
            // by plain text replacement.
            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='FileName']/@Value");

            if (n != null)
                n.InnerText = this.txtSourceFIleName.Text;

            string text = doc.OuterXml;

            // Every case-sensitive occurrence of the text MarketingListName in the serialised XML
            // is replaced, wherever it appears. Because this skips XmlDocument's own escaping,
            // Escape turns characters such as & and < into entities first. For example, a list
            // named A&B is written as A&amp;B.
            text = text.Replace("MarketingListName", System.Security.SecurityElement.Escape(listName));

            return text;
        }

        /// <summary>
        /// Creates the contact source file.
        /// </summary>
        /// <returns></returns>
        private string CreateContactSourceFile()
        {
            // Only the six destination connection parameters are filled in this template; nothing
            // on its source side is changed.
            Assembly a = Assembly.GetExecutingAssembly();
            StreamReader r = new StreamReader(a.GetManifestResourceStream(string.Format("DynamicsCRMmarketingList.Templates.{0}", CREATECONTACTSPROJETCNAME)));
            XmlDocument doc = new XmlDocument();
            doc.Load(r);

            XmlNode n = null;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='CrmServerUrl']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMServerUrl;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Organisation']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMOrganisationName;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='CrmAuthenticationProvider']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMAuthenticationProvider;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Username']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMUsername;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Domain']/@Value");

            if (n != null)
                n.InnerText = string.Empty;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Password']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMPassword;

            return doc.OuterXml;
        }

        /// <summary>
        /// Creates the add members project file.
        /// </summary>
        /// <returns></returns>
        private string AddmembersSourceFile()
        {
            Assembly a = Assembly.GetExecutingAssembly();
            StreamReader r = new StreamReader(a.GetManifestResourceStream(string.Format("DynamicsCRMmarketingList.Templates.{0}", ADDCONTCTSASMEMBERSPROJETCNAME)));
            XmlDocument doc = new XmlDocument();
            doc.Load(r);

            XmlNode n = null;

            // The first six parameters set the destination connection, in the same way as the
            // other generators.
            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='CrmServerUrl']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMServerUrl;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Organisation']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMOrganisationName;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='CrmAuthenticationProvider']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMAuthenticationProvider;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Username']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMUsername;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Domain']/@Value");

            if (n != null)
                n.InnerText = string.Empty;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='Password']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMPassword;

            // The lookup named Lookup2 has its own data source, so it gets the same server,
            // organisation and credentials. Its lookups then run against the same CRM server as
            // the destination.
            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='Lookup2']/DataSource/Initialization/Parameter[@Name='CrmServerUrl']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMServerUrl;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='Lookup2']/DataSource/Initialization/Parameter[@Name='Organisation']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMOrganisationName;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='Lookup2']/DataSource/Initialization/Parameter[@Name='CrmAuthenticationProvider']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMAuthenticationProvider;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='Lookup2']/DataSource/Initialization/Parameter[@Name='Username']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMUsername;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='Lookup2']/DataSource/Initialization/Parameter[@Name='Domain']/@Value");

            if (n != null)
                n.InnerText = string.Empty;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='Lookup2']/DataSource/Initialization/Parameter[@Name='Password']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMPassword;

            // The ListName lookup is given the same connection settings as the destination as
            // well.
            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='ListName']/DataSource/Initialization/Parameter[@Name='CrmServerUrl']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMServerUrl;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='ListName']/DataSource/Initialization/Parameter[@Name='Organisation']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMOrganisationName;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='ListName']/DataSource/Initialization/Parameter[@Name='CrmAuthenticationProvider']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMAuthenticationProvider;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='ListName']/DataSource/Initialization/Parameter[@Name='Username']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMUsername;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='ListName']/DataSource/Initialization/Parameter[@Name='Domain']/@Value");

            if (n != null)
                n.InnerText = string.Empty;

            n = doc.SelectSingleNode("/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='ListName']/DataSource/Initialization/Parameter[@Name='Password']/@Value");

            if (n != null)
                n.InnerText = this.crmServerControl.CRMPassword;

            // The result is the complete serialised project. The generate handler writes it to the
            // add-members file.
            return doc.OuterXml;
        }

        /// <summary>
        /// Handles the Click event of the btnGenerate control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void btnGenerate_Click(object sender, EventArgs e)
        {
            // The && operator short-circuits, so ValidateTarget runs only when the list name is
            // present. If either check fails, nothing is shown.
            if (this.ValidateSource() && this.ValidateTarget())
            {
                using (FOutput frmOutput = new FOutput())
                {
                    // Files are written only when the output dialog is confirmed with OK; any
                    // other result does nothing.
                    if (frmOutput.ShowDialog(this) == DialogResult.OK)
                    {
                        // CreateDirectory also creates any missing parent folders.
                        if (!Directory.Exists(frmOutput.OutputPath))
                            Directory.CreateDirectory(frmOutput.OutputPath);

                        // The finally block below always restores the cursor. Exceptions from file
                        // writing are not caught here, so they propagate after the cursor is
                        // reset.
                        this.Cursor = Cursors.WaitCursor;

                        try
                        {
                            // The order of this list becomes the order of steps in the run file:
                            // create list (optional), create contacts, then add members.
                            List<string> files = new List<string>();

                            if (this.chkCreateifNotExist.Checked)
                            {
                                string file = Path.Combine(frmOutput.OutputPath, FMain.CREATEMARKETINGLIST);

                                // AppendAllText would add to an existing file and leave two XML
                                // documents in it, so any old copy is deleted first.
                                if (File.Exists(file))
                                    File.Delete(file);

                                File.AppendAllText(file, this.GenerateCreateListSourceFile());
                                files.Add(file);
                            }

                            // This project is written to disk but is not added to the files list,
                            // so it does not become a step in the run file.
                            string listSourceFile = Path.Combine(frmOutput.OutputPath, FMain.LISTSOURCEPROJETCNAME);

                            if (File.Exists(listSourceFile))
                                File.Delete(listSourceFile);

                            // The list name is passed in here, and GenerateSourceFile substitutes
                            // it into the serialised template text.
                            File.AppendAllText(listSourceFile, this.GenerateSourceFile(this.txtMarketingListName.Text));

                            string createContactsFile = Path.Combine(frmOutput.OutputPath, FMain.CREATECONTACTSPROJETCNAME);

                            if (File.Exists(createContactsFile))
                                File.Delete(createContactsFile);

                            File.AppendAllText(createContactsFile, this.CreateContactSourceFile());
                            files.Add(createContactsFile);

                            string addMembersFile = Path.Combine(frmOutput.OutputPath, FMain.ADDCONTCTSASMEMBERSPROJETCNAME);

                            if (File.Exists(addMembersFile))
                                File.Delete(addMembersFile);

                            File.AppendAllText(addMembersFile, this.AddmembersSourceFile());
                            files.Add(addMembersFile);

                            // The run file is named after the solution name; for example, a
                            // solution called Import produces Import.dsrun in the output folder.
                            string runFile = Path.Combine(frmOutput.OutputPath, string.Format("{0}.dsrun", frmOutput.SolutionName));

                            if (File.Exists(runFile))
                                File.Delete(runFile);

                            // The list is passed as built, so its order sets the step order.
                            this.GenerateDataSyncRunFile(runFile, files);

                            MessageBox.Show(this, "Data Sync Project files created Successfully.", "Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        finally
                        {
                            this.Cursor = Cursors.Default;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the data sync run file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="projectFiles">The project files.</param>
        private void GenerateDataSyncRunFile(string fileName, List<string> projectFiles)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);

            XmlTextWriter writer = null;

            try
            {
                // A UTF8Encoding built with the default constructor emits no byte order mark. The
                // writer creates or overwrites the file.
                writer = new XmlTextWriter(fileName, new UTF8Encoding());
                writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument();
                writer.WriteStartElement("Project");
                writer.WriteStartElement("Steps");

                // Null entries are skipped, so they produce no Step element.
                foreach (string item in projectFiles)
                {
                    if (item != null)
                    {
                        writer.WriteStartElement("Step");
                        // Every step uses the same handler type and runs under the condition
                        // Success. Its Name is the project file name without its extension, for
                        // example Create Unknown Contacts.
                        writer.WriteAttributeString("Type", "Belverel.DataSync.Run.Handlers.DataSyncStepHandler, Belverel.DataSync.Run");
                        writer.WriteAttributeString("Name", Path.GetFileNameWithoutExtension(item));
                        writer.WriteAttributeString("RunCondition", "Success");
                        // The key is the hash code of a new GUID, formatted as eight hex digits.
                        // It is new on every run, and nothing here checks that keys differ between
                        // steps.
                        writer.WriteAttributeString("Key", Guid.NewGuid().GetHashCode().ToString("X8"));
                        // Only the file name is stored, not the full path, so the run file refers
                        // to project files in its own folder.
                        writer.WriteString(Path.GetFileName(item));
                        writer.WriteEndElement();
                    }
                }

                // These two calls close Steps and then Project, in reverse order of opening.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                // The writer is closed even when writing fails, which releases the file handle.
                if (writer != null)
                    writer.Close();
            }
        }
    }
}
