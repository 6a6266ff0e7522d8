/*
 * Drives a Windows Forms wizard that either backs up a SQL Server database or restores one from a
 * backup file, turning the user's choices into a chain of Task objects rooted at theTask. The
 * welcome, options and backup pages are built at construction; the restore pages are appended only
 * when restore is chosen, and the wizard jumps past the backup pages to reach them. OnNextClick
 * stores each page's values on theTask and links the next action as the single OnSuccess child of
 * the step before it. OnWizardPageEnter fills pages from the server, and OnWizardPageLeave resets
 * the Next and Finish buttons. GetConnectionString reads the server and login values back from
 * theTask, so a server page must be passed before any database page queries. On the schedule page
 * the chain is saved as XML and a weekly scheduled task is registered to run this program with
 * that file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Belverel.Framework.Xml;
using Belverel.Backup.Wizard.TaskScheduler;
using Crownwood.DotNetMagic.Common;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;

using System.Data.SqlClient;
using System.Data.Common;
using System.IO;
using System.Xml.Serialization;

namespace Belverel.Backup.Wizard
{
    /// <summary>
    /// The main user interface form.
    /// This is where all the work for the application is done.
    /// </summary>
    internal class FMain : WizardDialog
    {

        #region Fields

        /// <summary>
        /// Number of steps in the Backup Database Process
        /// </summary>
        private int _BackupSteps = 0;

        /// <summary>
        /// Number of steps in the Restore Database Process
        /// </summary>
        private int _RestoreSteps = 0;

        /// <summary>
        /// Root task named "Prepare", created by whichever of the ChooseBackupFile or
        /// ChooseSqlServer pages is passed first; later pages store values on it or on steps found
        /// below it, and while it is null the database pages skip loading and GetConnectionString
        /// must not be called.
        /// </summary>
        private Task theTask;

        /// <summary>
        /// Container disposed together with the form when it has been assigned.
        /// </summary>
        private System.ComponentModel.Container components;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FMain"/> class.
        /// </summary>
        public FMain()
        {
            InitializeComponent();

            // Paint as double-buffered to remove flicker.
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);

            // Replaces the caption set in InitializeComponent with Global.AppTitle and mirrors it
            // onto the wizard header.
            Text = Global.AppTitle;
            WizardControl.Title = Text;

            // Pages are built last, after InitializeComponent has set up the wizard control.
            SetupWizardPages();
        }
        #endregion

        #region WizardPage Management
        /// <summary>
        /// Clears the page list and rebuilds it: welcome page at index 0, options at index 1, then
        /// the eight backup pages from CreateBackupDBSteps at indexes 2 to 9; restore pages are not
        /// added here. Finish starts disabled until a page enables it in OnWizardPageEnter.
        /// </summary>
        private void SetupWizardPages()
        {
            // Remove Existing Pages
            WizardControl.WizardPages.Clear();

            // Add User Details Page
            WizardPage pUserInformation = new WizardPage();
            pUserInformation.Control = new UserInformation();
            pUserInformation.SubTitle = "Welcome";
            WizardControl.WizardPages.Add(pUserInformation);

            // Add Options Page
            WizardPage pOptions = new WizardPage();
            pOptions.Control = new ChooseOption();
            pOptions.SubTitle = "Options";
            WizardControl.WizardPages.AddRange(new WizardPage[] { pOptions });

            // Backup pages follow the options page directly, so choosing backup simply continues
            // with Next.
            CreateBackupDBSteps();

            WizardControl.FinishButton.Enabled = false;
        }

        /// <summary>
        /// Adds the backup pages once, guarded by _BackupSteps being zero. Eight pages are added
        /// but the counter ends at seven because Finish is not counted; OnNextClick relies on that
        /// count to jump from the options page to the restore pages.
        /// </summary>
        private void CreateBackupDBSteps()
        {
            if (_BackupSteps == 0)
            {

                WizardPage pSelectServer = new WizardPage();
                pSelectServer.Control = new ChooseSqlServer();
                pSelectServer.SubTitle = "Select SQL Server";
                _BackupSteps++;

                WizardPage pSelectDatabase = new WizardPage();
                pSelectDatabase.Control = new ChooseDatabase();
                pSelectDatabase.SubTitle = "Select Database to backup";
                _BackupSteps++;

                WizardPage pCompression = new WizardPage();
                pCompression.Control = new ChooseCompression();
                pCompression.SubTitle = "Compress Backup File";
                _BackupSteps++;

                WizardPage pSecurity = new WizardPage();
                ChooseEncryption encryptionControl = new ChooseEncryption();
                // The encryption page reports its validity through OnPageValid, and the handler
                // copies it onto the Next button.
                encryptionControl.OnPageValid += new PageValid(encryptionControl_OnPageValid);
                pSecurity.Control = encryptionControl;
                pSecurity.SubTitle = "Encrypt Backup File";
                _BackupSteps++;

                WizardPage pLocation = new WizardPage();
                ChooseLocation locationControl = new ChooseLocation();
                // Lets the location page refresh its example path whenever the file name pattern
                // changes.
                locationControl.OnFileFormatChanged += new EventHandler(locationControl_OnFileFormatChanged);
                pLocation.Control = locationControl;
                pLocation.SubTitle = "Set Location";
                _BackupSteps++;

                WizardPage pFinish = new WizardPage();
                pFinish.Control = new Finish();
                pFinish.SubTitle = "Finish";

                WizardPage pRunNow = new WizardPage();
                BackupNow backupNowControl = new BackupNow();
                pRunNow.Control = backupNowControl;
                pRunNow.SubTitle = "Backup Database";
                _BackupSteps++;

                WizardPage pSchedule = new WizardPage();
                ChooseSchedule scheduleControl = new ChooseSchedule();
                pSchedule.Control = scheduleControl;
                pSchedule.SubTitle = "Create Schedule";
                _BackupSteps++;


                // The order added differs from the order created: the run-now and schedule pages
                // come before Finish, which is last.
                WizardControl.WizardPages.AddRange(new WizardPage[] { pSelectServer, pSelectDatabase, pCompression, pSecurity, pLocation, pRunNow, pSchedule, pFinish });
            }
        }

        /// <summary>
        /// Appends the five restore pages after all backup pages, only the first time restore is
        /// chosen; choosing restore again reuses the pages already added. Unlike _BackupSteps,
        /// _RestoreSteps counts all five, Finish included.
        /// </summary>
        private void CreateRestoreDBSteps()
        {
            if (_RestoreSteps == 0)
            {

                WizardPage pSelectFile = new WizardPage();
                ChooseBackupFile chooseFileControl = new ChooseBackupFile();
                // Next follows whatever validity the file page reports through OnPageValid.
                chooseFileControl.OnPageValid += new PageValid(chooseBackupFileControl_OnPageValid);
                pSelectFile.Control = chooseFileControl;
                pSelectFile.SubTitle = "Select your backup file";
                _RestoreSteps++;

                WizardPage pSelectServer = new WizardPage();
                pSelectServer.Control = new ChooseSqlServer();
                pSelectServer.SubTitle = "Select SQL Server";
                _RestoreSteps++;

                WizardPage pFinish = new WizardPage();
                pFinish.Control = new Finish();
                pFinish.SubTitle = "Finish";
                _RestoreSteps++;

                WizardPage pSelectDatabase = new WizardPage();
                pSelectDatabase.Control = new ChooseDatabase2();
                pSelectDatabase.SubTitle = "Select Database to Restore";
                _RestoreSteps++;

                WizardPage pStart = new WizardPage();
                pStart.Control = new RestoreNow();
                pStart.SubTitle = "Restore the Database";
                _RestoreSteps++;

                // Again the order differs from creation: the database page follows the server page
                // and Finish is last, so the restore pages sit at indexes 10 to 14.
                WizardControl.WizardPages.AddRange(new WizardPage[] { pSelectFile, pSelectServer, pSelectDatabase, pStart, pFinish });
            }
        }

        /// <summary>
        /// Called whenever the wizard page is entered.
        /// </summary>
        /// <param name="wp"></param>
        /// <param name="wc"></param>
        protected override void OnWizardPageEnter(WizardPage wp, WizardControl wc)
        {
            // Back To Normal Finish Button
            WizardControl.FinishButton.Text = "Finish";

            this.Cursor = Cursors.WaitCursor;

            try
            {
                // Dispatches on the page control's Name, so each case fires only when that
                // control's Name equals the case string.
                switch (wp.Control.Name)
                {
                    case "ChooseBackupFile":
                        // Entering the file page clears any files left in the working directory,
                        // the same cleanup done when the form closes.
                        DirectoryDelete(Global.WorkingDirectory);

                        ChooseBackupFile cf = wp.Control as ChooseBackupFile;

                        if (cf != null)
                        {
                            // Reset the chosen file and re-run the page's validation against the
                            // empty name.
                            cf.FileName = string.Empty;
                            cf.ValidatePage();
                        }
                        break;

                    case "ChooseOption":
                        WizardControl.NextButton.Enabled = true;
                        break;

                    case "ChooseDatabase":
                        ChooseDatabase cd = wp.Control as ChooseDatabase;
                        // Loading needs the server details on theTask for GetConnectionString;
                        // without a task the list is left untouched and Next is not enabled here.
                        if (theTask != null)
                        {
                            cd.DatabaseList.Text = string.Empty;
                            cd.DatabaseList.Items.Clear();

                            // Repaints at once so the cleared list shows while the query below
                            // blocks.
                            this.Refresh();

                            using (SqlConnection myConnection = new SqlConnection(GetConnectionString("master")))
                            {
                                myConnection.Open();
                                // Lists every database the login can open; has_dbaccess drops
                                // those it cannot.
                                using (SqlCommand comm = new SqlCommand("SELECT [name], [dbid], [crdate], [cmptlevel], [status] FROM [sysdatabases] where has_dbaccess([name]) = 1", myConnection))
                                {
                                    comm.CommandType = CommandType.Text;

                                    // execute the command
                                    using (SqlDataReader rdr = comm.ExecuteReader(CommandBehavior.CloseConnection))
                                    {
                                        if ((rdr != null) && (rdr.HasRows))
                                        {
                                            while (rdr.Read())
                                            {
                                                string databaseName;
                                                if (!rdr.IsDBNull(0))
                                                {
                                                    // The name is trimmed and lower-cased only for
                                                    // comparison, so "Master" or "MSDB " is skipped too,
                                                    // while the list receives the name exactly as the
                                                    // server returned it.
                                                    databaseName = rdr.GetString(0).Trim().ToLower();
                                                    switch (databaseName)
                                                    {
                                                        case "tempdb":
                                                        case "msdb":
                                                        case "model":
                                                        case "master":
                                                            break;
                                                        default:
                                                            cd.DatabaseList.Items.Add(rdr.GetString(0));
                                                            break;
                                                    }
                                                }


                                            }
                                        }

                                        // The reader was opened with CloseConnection, so closing
                                        // it also closes myConnection before the explicit Close
                                        // below.
                                        rdr.Close();
                                    }
                                }
                                myConnection.Close();
                            }

                            // Preselect the first user database and allow Next; with no user
                            // databases Next keeps the disabled state set when the server page was
                            // left.
                            if (cd.DatabaseList.Items.Count > 0)
                            {
                                cd.DatabaseList.Text = cd.DatabaseList.Items[0].ToString();
                                WizardControl.NextButton.Enabled = true;
                            }
                        }

                        break;

                    case "ChooseDatabase2":
                        ChooseDatabase2 cd2 = wp.Control as ChooseDatabase2;
                        // Shows the same list as the backup database page, but preselects the
                        // database name recorded in the chosen backup file.
                        if (theTask != null)
                        {
                            cd2.DatabaseList.Text = string.Empty;
                            cd2.DatabaseList.Items.Clear();
                            string databaseNameToRestore = string.Empty;

                            this.Refresh();

                            using (SqlConnection myConnection = new SqlConnection(GetConnectionString("master")))
                            {
                                myConnection.Open();
                                using (SqlCommand comm = new SqlCommand("SELECT [name], [dbid], [crdate], [cmptlevel], [status] FROM [sysdatabases] where has_dbaccess([name]) = 1", myConnection))
                                {
                                    comm.CommandType = CommandType.Text;

                                    // execute the command
                                    using (SqlDataReader rdr = comm.ExecuteReader(CommandBehavior.SingleResult))
                                    {
                                        // This reader uses SingleResult instead of
                                        // CloseConnection, so myConnection stays open after the
                                        // reader closes; GetDatabaseName below uses that open
                                        // connection.
                                        if ((rdr != null) && (rdr.HasRows))
                                        {

                                            while (rdr.Read())
                                            {
                                                string databaseName;
                                                if (!rdr.IsDBNull(0))
                                                {
                                                    databaseName = rdr.GetString(0).Trim().ToLower();
                                                    switch (databaseName)
                                                    {
                                                        case "tempdb":
                                                        case "msdb":
                                                        case "model":
                                                        case "master":
                                                            break;
                                                        default:
                                                            cd2.DatabaseList.Items.Add(rdr.GetString(0));
                                                            break;
                                                    }
                                                }
                                            }
                                        }

                                        rdr.Close();
                                    }
                                }

                                // get the database name from the backup file
                                NV backupPathSetting = theTask.FindParameter("BackupPath");
                                // Both values were stored by the ChooseBackupFile page when Next
                                // was clicked there.
                                NV backupFileSetting = theTask.FindParameter("BackupFileName");
                                if (backupPathSetting != null && backupPathSetting != null)
                                {
                                    RestoreDatabase restoreDatabase = new RestoreDatabase();
                                    TaskAction action = new Prepare();

                                    // Rebuilds the full path from the two parts saved by the file
                                    // page after passing each through ExpandControlCommands, e.g.
                                    // C:\Backups and sales.bak join to C:\Backups\sales.bak.
                                    string file = Path.Combine(action.ExpandControlCommands(theTask, backupPathSetting.GetString()), action.ExpandControlCommands(theTask, backupFileSetting.GetString()));

                                    if (File.Exists(file))
                                    {
                                        // Reads the database name recorded in the backup over the
                                        // still-open master connection; if the file is missing the
                                        // name stays empty.
                                        databaseNameToRestore = restoreDatabase.GetDatabaseName(myConnection, file);
                                    }
                                }

                                myConnection.Close();
                            }

                            

                            // Preselects that name and allows Next even when it is empty, unlike
                            // the backup database page.
                            cd2.DatabaseList.Text = databaseNameToRestore;
                            WizardControl.NextButton.Enabled = true;
                        }

                        break;

                    case "ChooseLocation":
                        ChooseLocation choosefile = wp.Control as ChooseLocation;

                        // Refreshes the location page's view each time it is entered.
                        choosefile.UpdateView();
                        break;

                    case "BackupNow":
                        BackupNow backup = wp.Control as BackupNow;
                        // Hands the built task chain to the page that runs the backup.
                        backup.Task = theTask;
                        backup.UpdateView();
                        break;

                    case "RestoreNow":
                        RestoreNow restore = wp.Control as RestoreNow;
                        // Hands the built restore chain to the page that runs the restore.
                        restore.Task = theTask;
                        restore.UpdateView();

                        // Restore can finish from here; Finish is disabled again when this page is
                        // left, through the default case of OnWizardPageLeave.
                        WizardControl.FinishButton.Enabled = true;
                        break;

                    case "ChooseSchedule":
                        // A backup can be finished once the schedule page is reached.
                        WizardControl.FinishButton.Enabled = true;
                        break;

                    case "Finish":
                        // On the last page Finish is captioned Close and Next is off; every other
                        // page entry resets the caption to "Finish" at the top of this method.
                        WizardControl.FinishButton.Text = "Close";
                        WizardControl.FinishButton.Enabled = true;
                        WizardControl.NextButton.Enabled = false;
                        break;

                    case "UserInformation":
                        UserInformation ui = wp.Control as UserInformation;
                        if (ui != null)
                        {
                            ui.Refresh();
                        }
                        break;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                this.Cursor = Cursors.Default;
                // Runs even if a case above throws, so the cursor is restored and the base enter
                // handling always happens.
                base.OnWizardPageEnter(wp, wc);
            }

        }

        /// <summary>
        /// Called whenever the next button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnNextClick(object sender, CancelEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                // Acts on the page being left, which is still the selected page while Next is
                // being handled.
                WizardPage wp = WizardControl.WizardPages[WizardControl.SelectedIndex];
                switch (wp.Control.Name)
                {
                    case "ChooseOption":
                        ChooseOption option = wp.Control as ChooseOption;
                        // Backup needs no work here because its pages already follow the options
                        // page.
                        switch (option.Option)
                        {
                            case "BACKUPDB":
                                break;

                            case "RESTOREDB":
                                CreateRestoreDBSteps();

                                // Jump past the backup pages: from the options page at index 1
                                // with seven counted backup steps this sets index 9, the backup
                                // Finish page that _BackupSteps does not count; the restore pages
                                // start right after it at index 10.
                                WizardControl.SelectedIndex = (WizardControl.SelectedIndex + _BackupSteps) + 1;
                                break;
                        }
                        break;


                    case "ChooseBackupFile":
                        ChooseBackupFile chooseBackupFile = wp.Control as ChooseBackupFile;

                        if (chooseBackupFile != null)
                        {
                            // Whichever of this page or the server page is passed first creates
                            // the root task.
                            if (theTask == null)
                                theTask = new Task(null, null, "Prepare");

                            // Stores the chosen file split into folder and name; the restore
                            // database page joins them again.
                            theTask.Values.Add("BackupPath", Path.GetDirectoryName(chooseBackupFile.FileName));
                            theTask.Values.Add("BackupFileName", Path.GetFileName(chooseBackupFile.FileName));
                        }
                        break;

                    case "ChooseSqlServer":
                        ChooseSqlServer cs = wp.Control as ChooseSqlServer;

                        if (cs != null)
                        {

                            if (theTask == null)
                                theTask = new Task(null, null, "Prepare");

                            theTask.Values.Add("Server", cs.Server);
                            // LoginMode is the value GetConnectionString compares with "Trusted";
                            // user name and password are stored only for SQL authentication.
                            theTask.Values.Add("LoginMode", cs.Authentication);

                            if (cs.Authentication == "SQL")
                            {
                                theTask.Values.Add("Username", cs.Username);
                                theTask.Values.Add("Password", cs.Password);
                            }

                            // test the connection
                            try
                            {
                                // Opens and closes a connection to master only to prove the
                                // settings work.
                                using (SqlConnection myConnection = new SqlConnection(GetConnectionString("master")))
                                {
                                    myConnection.Open();
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(this, string.Format("{0}", ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                // On failure the error is shown and e.Cancel is set before the
                                // event reaches the base Next handling.
                                e.Cancel = true;
                            }
                        }
                        break;

                    case "ChooseDatabase":
                        ChooseDatabase cd = wp.Control as ChooseDatabase;

                        if (theTask != null)
                        {
                            // Clearing first replaces any chain from an earlier pass through this
                            // page, so going back and picking another database rebuilds everything
                            // below the root.
                            theTask.OnSuccess.Clear();
                            theTask.Values.Add("Database", cd.Database);
                            theTask.OnSuccess.Add(new Task(theTask, theTask, "BackupDatabase"));
                        }
                        break;

                    case "ChooseDatabase2":
                        ChooseDatabase2 cd2 = wp.Control as ChooseDatabase2;

                        if (theTask != null)
                        {
                            // The restore chain is just the root followed by a RestoreDatabase
                            // step.
                            theTask.OnSuccess.Clear();
                            theTask.Values.Add("Database", cd2.Database);
                            theTask.OnSuccess.Add(new Task(theTask, theTask, "RestoreDatabase"));
                        }
                        break;

                    case "ChooseCompression":
                        ChooseCompression cc = wp.Control as ChooseCompression;

                        if (theTask != null)
                        {
                            // Finds the BackupDatabase step directly under the root and replaces
                            // whatever followed it with CompressFiles, or with nothing when
                            // compression is off.
                            foreach (Task t in theTask.OnSuccess)
                            {
                                if (t.Name == "BackupDatabase")
                                {
                                    t.OnSuccess.Clear();

                                    if (cc.Compress)
                                        t.OnSuccess.Add(new Task(theTask, theTask, "CompressFiles"));
                                    break;
                                }
                            }
                        }
                        break;

                    case "ChooseEncryption":
                        ChooseEncryption ce = wp.Control as ChooseEncryption;

                        if (theTask != null)
                        {
                            // Encryption hangs off the compression step when there is one,
                            // otherwise straight off BackupDatabase, giving Prepare,
                            // BackupDatabase, CompressFiles, EncryptFiles or Prepare,
                            // BackupDatabase, EncryptFiles.
                            Task task = FindTask(theTask, "CompressFiles");
                            if (task != null)
                            {
                                task.OnSuccess.Clear();

                                if (ce.Encrypt)
                                {
                                    task.OnSuccess.Add(new Task(theTask, theTask, "EncryptFiles"));
                                    // The key is stored on the root task alongside the other
                                    // settings.
                                    theTask.Values.Add("EncryptKey", ce.Password);
                                }
                            }
                            else
                            {
                                task = FindTask(theTask, "BackupDatabase");
                                if (task != null)
                                {
                                    task.OnSuccess.Clear();

                                    if (ce.Encrypt)
                                    {
                                        task.OnSuccess.Add(new Task(theTask, theTask, "EncryptFiles"));
                                        theTask.Values.Add("EncryptKey", ce.Password);
                                    }
                                }
                            }

                        }
                        break;

                    case "ChooseLocation":
                        ChooseLocation cl = wp.Control as ChooseLocation;

                        if (theTask != null)
                        {
                            // FileFormat is stored as BackupFileName, and ZipFileName swaps its
                            // extension for .zip, e.g. db.bak gives db.zip.
                            theTask.Values.Add("Destination", cl.FileLocation);
                            theTask.Values.Add("BackupFileName", cl.FileFormat);
                            theTask.Values.Add("ZipFileName", Path.GetFileNameWithoutExtension(cl.FileFormat) + ".zip");

                            // CopyFiles is attached after the last step present, checking
                            // EncryptFiles first, then CompressFiles, then BackupDatabase.
                            Task task = FindTask(theTask, "EncryptFiles");
                            if (task != null)
                            {
                                task.OnSuccess.Clear();

                                Task newTask = new Task(theTask, theTask, "CopyFiles");
                                // When compression is in the chain the copy step is given the mask
                                // *.zip.
                                if (FindTask(theTask, "CompressFiles") != null)
                                    newTask.Values.Add("FileMask", "*.zip");

                                task.OnSuccess.Add(newTask);
                            }
                            else
                            {
                                task = FindTask(theTask, "CompressFiles");
                                if (task != null)
                                {
                                    task.OnSuccess.Clear();

                                    Task newTask = new Task(theTask, theTask, "CopyFiles");
                                    if (FindTask(theTask, "CompressFiles") != null)
                                        newTask.Values.Add("FileMask", "*.zip");

                                    task.OnSuccess.Add(newTask);
                                }
                                else
                                {
                                    task = FindTask(theTask, "BackupDatabase");
                                    if (task != null)
                                    {
                                        task.OnSuccess.Clear();

                                        // Without compression no FileMask value is added to the
                                        // copy step.
                                        Task newTask = new Task(theTask, theTask, "CopyFiles");
                                        task.OnSuccess.Add(newTask);
                                    }
                                }
                            }


                        }
                        break;

                    case "ChooseSchedule":
                        ChooseSchedule createschedule = wp.Control as ChooseSchedule;

                        if (theTask != null && createschedule != null)
                        {
                            if (createschedule.CreateSchedule)
                            {
                                // Prepare is used here for its ExpandControlCommands, to build
                                // names from the task values.
                                TaskAction action = new Prepare();
                                    
                                // Task files are saved under the machine-wide application data
                                // folder, in Belverel\Backup.Wizard.Tasks.
                                string tasksFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                                tasksFolder = Path.Combine(tasksFolder, "Belverel");
                                tasksFolder = Path.Combine(tasksFolder, "Backup.Wizard.Tasks");

                                if (!Directory.Exists(tasksFolder))
                                    Directory.CreateDirectory(tasksFolder);

                                // The task file is named from the expanded server and database,
                                // with backslashes turned into dashes so a named instance adds no
                                // folder level; e.g. an expansion of HOST\SQL01-Sales.xml becomes
                                // HOST-SQL01-Sales.xml.
                                tasksFolder = Path.Combine(tasksFolder, action.ExpandControlCommands(theTask, "$SERVER$-$DATABASE$.xml").Replace(@"\", "-"));

                                // The whole task chain is written to that file, whose name is
                                // passed to the scheduled task below.
                                XmlSerialiser.Serialise(theTask, tasksFolder);

                                // The same dash replacement is applied to the scheduled task's
                                // name.
                                string taskName = action.ExpandControlCommands(theTask, "Database Backup of $SERVER$-$DATABASE$").Replace(@"\", "-");

                                Belverel.Backup.Wizard.TaskScheduler.Scheduler scheduler = new Belverel.Backup.Wizard.TaskScheduler.Scheduler();

                                Belverel.Backup.Wizard.TaskScheduler.Task scheduledTask;

                                // An existing task with this name is replaced only if the user
                                // agrees; answering No leaves the switch without creating
                                // anything.
                                if (scheduler.Tasks[taskName] != null)
                                {
                                    if (MessageBox.Show(this, "There is already a Scheduled Task for this database\n\nDo you wish to delete the existing task and create a new one?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                                        break;

                                    scheduler.Tasks.Delete(taskName);
                                }

                                scheduledTask = scheduler.Tasks.NewTask(taskName);

                                scheduledTask.SetAccountInformation(string.Empty, null);
                                // The scheduled task runs this assembly with the quoted task file
                                // name as its argument, starting in the tasks folder.
                                scheduledTask.ApplicationName = this.GetType().Assembly.Location;
                                scheduledTask.Parameters = '\"' + Path.GetFileName(tasksFolder) + '\"';
                                scheduledTask.Comment = "Task Created by " + typeof(FMain).Assembly.GetName().Name;
                                scheduledTask.WorkingDirectory = Path.GetDirectoryName(tasksFolder);

                                // Each ticked day is OR-ed into the flags; with no day ticked the
                                // value stays empty.
                                DaysOfTheWeek scheduleDays = new DaysOfTheWeek();
                                if (createschedule.Monday)
                                    scheduleDays |= DaysOfTheWeek.Monday;
                                if (createschedule.Tuesday)
                                    scheduleDays |= DaysOfTheWeek.Tuesday;
                                if (createschedule.Wendnesday)
                                    scheduleDays |= DaysOfTheWeek.Wednesday;
                                if (createschedule.Thursday)
                                    scheduleDays |= DaysOfTheWeek.Thursday;
                                if (createschedule.Friday)
                                    scheduleDays |= DaysOfTheWeek.Friday;
                                if (createschedule.Saturday)
                                    scheduleDays |= DaysOfTheWeek.Saturday;
                                if (createschedule.Sunday)
                                    scheduleDays |= DaysOfTheWeek.Sunday;

                                // Hour and minute are narrowed to short for the weekly trigger.
                                Trigger weeklyTrigger = new Belverel.Backup.Wizard.TaskScheduler.WeeklyTrigger ((short)createschedule.Hour, (short)createschedule.Min, scheduleDays);
                                
                                scheduledTask.Triggers.Add(weeklyTrigger);

                                // The task is saved only if the property sheet shown to the user
                                // returns true.
                                if (scheduledTask.DisplayPropertySheet())
                                {
                                    scheduledTask.Save();
                                } 
                            }
                        }
                        break;
                }

                // write an event log entry once the copied files are done.
                Task copyFilesTask = FindTask(theTask, "CopyFiles");
                // Runs after every page's handling: any CopyFiles step found in the chain gets a
                // single EventLog step as its successor, rebuilt each time so repeated Next clicks
                // add no duplicates. While theTask is null FindTask returns null and nothing is
                // added.
                if (copyFilesTask != null)
                {
                    copyFilesTask.OnSuccess.Clear();

                    Task newTask = new Task(theTask, theTask, "EventLog");
                    newTask.Values.Add("EventSource", "Belverel SQL Backup Wizard");
                    newTask.Values.Add("EventMessage", "Backup of Database $DATABASE$ Completed Successfully.");

                    copyFilesTask.OnSuccess.Add(newTask);
                }
            }
            catch
            {
            }
            finally
            {
                // The empty catch above discards any exception, so the cursor is restored and
                // base.OnNextClick below still runs with whatever e.Cancel was set.
                this.Cursor = Cursors.Default;
            }

            base.OnNextClick(sender, e);
        }

        /// <summary>
        /// Called whenever the wizard page is left (the back or next button was clicked to move away from the current page).
        /// </summary>
        /// <param name="wp"></param>
        /// <param name="wc"></param>
        protected override void OnWizardPageLeave(WizardPage wp, WizardControl wc)
        {
            // Leaving the server page disables Next so the database page must enable it after
            // loading; leaving the location page changes nothing; leaving any other page disables
            // Finish, which only RestoreNow, ChooseSchedule and Finish turn back on when entered.
            switch (wp.Control.Name)
            {
                case "ChooseSqlServer":
                    WizardControl.NextButton.Enabled = false;
                    break;

                case "ChooseLocation":
                    break;

                default:
                    WizardControl.FinishButton.Enabled = false;
                    break;

            }

            base.OnWizardPageLeave(wp, wc);
        }

        /// <summary>
        /// Empty override, so caption title changes do nothing here and the base handling is not
        /// called.
        /// </summary>
        protected override void OnWizardCaptionTitleChanged(object sender, EventArgs e)
        {
        }

        // this is a recursive function!
        private Task FindTask(Task task, string name)
        {
            // Searches by name but returns on the first child at each level, so it follows only
            // the first OnSuccess entry down the chain; the chains built in OnNextClick give each
            // step at most one successor. E.g. in Prepare, BackupDatabase, CompressFiles, a search
            // for CompressFiles checks BackupDatabase, recurses into it and finds CompressFiles; a
            // null task or a step with no successors gives null.
            if (task != null)
            {
                foreach (Task child in task.OnSuccess)
                {
                    if (child.Name == name)
                    {
                        return child;
                    }
                    else
                    {
                        return FindTask(child, name);
                    }
                }
            }

            return null;
        }

        #endregion


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container when present, then lets the base dialog dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FMain));
            this.SuspendLayout();

            this.wizardControl.HeaderPanel.BackColor = System.Drawing.SystemColors.Window;
            this.wizardControl.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.wizardControl.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.wizardControl.HeaderPanel.Name = "_panelTop";
            this.wizardControl.HeaderPanel.Size = new System.Drawing.Size(520, 80);
            this.wizardControl.HeaderPanel.TabIndex = 1;
            this.wizardControl.Picture = ((System.Drawing.Image)(resources.GetObject("wizardControl.Picture")));
            this.wizardControl.Size = new System.Drawing.Size(520, 432);
            this.wizardControl.TrailerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.wizardControl.TrailerPanel.Location = new System.Drawing.Point(0, 384);
            this.wizardControl.TrailerPanel.Name = "_panelBottom";
            this.wizardControl.TrailerPanel.Size = new System.Drawing.Size(520, 48);
            this.wizardControl.TrailerPanel.TabIndex = 2;

            //
            // FMain
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(520, 432);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SQL Database Backup and Restore Wizard";
            this.TitleMode = Crownwood.DotNetMagic.Forms.WizardDialog.TitleModes.Steps;
            this.Closing += new CancelEventHandler(FMain_Closing);

            this.ResumeLayout(false);
        }
        #endregion

        #region Members
        /// <summary>
        /// Builds a connection string from the server and login values stored on theTask, so
        /// theTask must be non-null; every caller checks or creates it first. Missing values become
        /// empty strings. LoginMode "Trusted" uses Windows integrated security; any other value,
        /// including none, uses a SQL login with the stored user and password.
        /// </summary>
        private string GetConnectionString(string databaseName) 
        {
            string server = string.Empty;
            string username = string.Empty;
            string password = string.Empty;
            string loginmode = string.Empty;

            if (theTask.FindParameter("Server") != null)
            {
                server = theTask.FindParameter("Server").GetString();
            }

            if (theTask.FindParameter("Username") != null)
            {
                username = theTask.FindParameter("Username").GetString();
            }

            if (theTask.FindParameter("Password") != null)
            {
                password = theTask.FindParameter("Password").GetString();
            }

            if (theTask.FindParameter("LoginMode") != null)
            {
                loginmode = theTask.FindParameter("LoginMode").GetString();
            }

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server ?? string.Empty;
            builder.InitialCatalog = databaseName ?? string.Empty;

            if (loginmode == "Trusted")
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                // PersistSecurityInfo keeps the password in the connection's string after it is
                // opened.
                builder.PersistSecurityInfo = true;
                builder.UserID = username ?? string.Empty;
                builder.Password = password ?? string.Empty;
            }

            // Pooling is off, so each connection closed in this form really closes instead of
            // returning to a pool.
            builder.Pooling = false;
            return builder.ConnectionString;
        }
        #endregion

        #region Event Handlers
        private void encryptionControl_OnPageValid(object sender, bool value)
        {
            // Mirrors the encryption page's validity onto Next.
            WizardControl.NextButton.Enabled = value;
        }
        private void locationControl_OnFileFormatChanged(object sender, EventArgs e)
        {
            // Builds a preview of the backup path by expanding both the folder and the file name
            // pattern against the current task values; nothing happens before theTask exists.
            ChooseLocation cl = sender as ChooseLocation;
            if (cl != null && theTask != null)
            {
                TaskAction action = new Prepare();
                
                cl.FileFormatExample = Path.Combine(action.ExpandControlCommands(theTask, cl.FileLocation), action.ExpandControlCommands(theTask, cl.FileFormat));
            }
        }
        private void chooseBackupFileControl_OnPageValid(object sender, bool value)
        {
            WizardControl.NextButton.Enabled = value;
        }
        #endregion

        #region Tidy
        /// <summary>
        /// Deletes a directory tree bottom-up: files first, then each subdirectory recursively,
        /// then the directory itself, but only when no files remain in it. A missing directory is
        /// ignored.
        /// </summary>
        private void DirectoryDelete(string srcPath)
        {
            if (Directory.Exists(srcPath))
            {
                foreach (string s in Directory.GetFiles(srcPath))
                {
                    // Each file gets up to four delete tries with a 100 ms pause after each
                    // failure: attempts counts 4, 3, 2, 1 and the loop ends when it reaches zero.
                    int attempts = 4;
                    do
                    {
                        try
                        {
                            FileDelete(s);
                        }
                        catch
                        {
                            if (attempts > 0)
                            {
                                System.Threading.Thread.Sleep(100);
                                attempts -= 1;
                            }
                            else
                                throw;
                            continue;
                        }
                        // A successful delete leaves the retry loop at once.
                        break;
                    } while (attempts > 0);

                }

                DirectoryInfo dir = new DirectoryInfo(srcPath);
                foreach (DirectoryInfo d in dir.GetDirectories())
                {
                    DirectoryDelete(Path.Combine(srcPath, d.Name));
                }

                // Directory.Delete here is not recursive, so it fails while anything is still
                // inside; such failures go through the same four-try retry.
                if (Directory.GetFiles(srcPath).Length == 0)
                {
                    int attempts = 4;
                    do
                    {
                        try
                        {
                            Directory.Delete(srcPath);
                        }
                        catch
                        {
                            if (attempts > 0)
                            {
                                System.Threading.Thread.Sleep(100);
                                attempts -= 1;
                            }
                            else
                                throw;
                            continue;
                        }
                        break;
                    } while (attempts > 0);

                }
            }
        }

        private void FileDelete(string fileName)
        {
            if (File.Exists(fileName))
            {
                // The read-only bit is cleared first because File.Delete refuses read-only files;
                // the mask keeps every other attribute, e.g. ReadOnly|Archive becomes Archive.
                FileAttributes attributes = File.GetAttributes(fileName);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(fileName, (~FileAttributes.ReadOnly) & attributes);
                }
                File.Delete(fileName);
            }
        }

        private void FMain_Closing(object sender, CancelEventArgs e)
        {
            // Clears the working directory when the form closes, as entering the backup file page
            // also does.
            DirectoryDelete(Global.WorkingDirectory);
        }
        #endregion

    }
}
