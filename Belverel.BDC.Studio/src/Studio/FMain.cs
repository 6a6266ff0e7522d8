/*
 * Main window of the studio. The constructors build the designer layout, validate the license and
 * then run SetUp, which restores the saved window placement, swaps in new renderers, wires schema
 * explorer and canvas events, sets which commands are enabled and may show the trial dialog. Menu
 * clicks and a few key combinations are turned into UIAction objects by name through
 * ActionFactory.GetAction. Each action is run with this form as its IUIContext, and it calls back
 * into ResetEnvironment, UpdateApplicationStatus, RefreshSchemaView and SetTab. CurrentState and
 * Project.Current together decide which commands UpdateApplicationStatus enables.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Data.OleDb;
using System.Data.SqlClient;
using ActiproSoftware.UIStudio.Bar;
using ActiproSoftware.UIStudio.Dock;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.UIStudio.TabStrip;
using Belverel.BDC.Common;
using Belverel.BDC.Studio.Controls;
using Belverel.BDC.Studio.Properties;
using Belverel.BDC.Studio.Actions;
using Belverel.Licensing;

#endregion

namespace Belverel.BDC.Studio
{
    [LicenseProviderAttribute(typeof(MyLicenseProvider))]
    public partial class FMain : Form, Studio.Actions.IUIContext
    {
        #region Properties

        /// <summary>
        /// Holds the result of LicenseManager.Validate cast to StdEditionLicense. It stays null if
        /// validation throws, and DisplayTrialLicense treats null the same as a trial license.
        /// </summary>
        internal StdEditionLicense _License;

        /// <summary>
        /// Set to true either by a successful validation in InitializeLicense or by an OK result
        /// from the trial dialog.
        /// </summary>
        internal bool OK_TO_GO = false;
        /// <summary>
        /// Set when the trial dialog is cancelled. FMain_FormClosing then skips the File.Close
        /// action, so that action cannot cancel the exit started by Application.Exit.
        /// </summary>
        internal bool MUST_ABORT = false;

        #region CurrentState

        /// <summary>
        /// Selects the branch taken in UpdateApplicationStatus. Assigning it does not refresh the
        /// commands, so callers must call UpdateApplicationStatus afterwards.
        /// </summary>
        private APP_STATE _CurrentState = APP_STATE.None;

        public APP_STATE CurrentState
        {
            get { return _CurrentState; }
            set { _CurrentState = value; }
        }

        #endregion

        /// <summary>
        /// Editor and Canvas forward to designWorkspace1, so they are only usable once
        /// InitializeComponent has created it.
        /// </summary>
        public SyntaxEditor Editor
        {
            get { return this.designWorkspace1.Editor; }
        }

        public DesignCanvas Canvas
        {
            get { return this.designWorkspace1.Canvas; }
        }

        #region CurrentFileName

        /// <summary>
        /// Starts as an empty string, but ResetEnvironment sets it to null. UpdateApplicationStatus
        /// tests it with IsNullOrEmpty, so both values give the plain title.
        /// </summary>
        private string currentFileName = String.Empty;

        public string CurrentFileName
        {
            get { return currentFileName; }
            set { currentFileName = value; }
        }

        #endregion

        #region CurrentOutputFileName

        /// <summary>
        /// Like CurrentFileName, this starts empty and is set to null by ResetEnvironment.
        /// </summary>
        private string currentOutputFileName = String.Empty;

        public string CurrentOutputFileName
        {
            get { return currentOutputFileName; }
            set { currentOutputFileName = value; }
        }

        #endregion

        #endregion

        #region Constructors & Overrides

        /// <summary>
        /// The order matters. SetUp touches barManager1 commands, schemaExplorer1 and Canvas, which
        /// InitializeComponent creates, and DisplayTrialLicense reads the _License field that
        /// InitializeLicense fills.
        /// </summary>
        public FMain()
        {
            InitializeComponent();
            InitializeLicense();
            SetUp();
        }

        public FMain(string[] commandline)
        {
            InitializeComponent();
            InitializeLicense();
            SetUp();

            // Only the first argument is used, as a project path. It is opened after SetUp, and
            // therefore after any trial dialog has closed.
            if (commandline.Length > 0)
            {
                ActionFileOpen action = new ActionFileOpen();
                action.OpenProject(this, commandline[0]);
            }
        }

        private void SetUp()
        {
            // Setup The default font for the app!
            this.Font = Studio.Global.Instance.DefaultFont;
            
            // Any exception here is swallowed. The properties assigned before the failure keep
            // their new values and the rest keep the designer values. The Manual start position is
            // needed for the saved Location to take effect.
            try
            {
                StartPosition = FormStartPosition.Manual;
                WindowState = Global.Instance.ApplicationSettings.FormWindowState;
                Location = Global.Instance.ApplicationSettings.Location;
                Size = Global.Instance.ApplicationSettings.Size;
            } catch
            {
            }

            // These replace the Office 2003 dock and tab strip renderers, and their gradients,
            // that InitializeComponent assigned.
            barManager1.Renderer = new Office2003BarRenderer(ActiproSoftware.Drawing.WindowsColorSchemeType.Unknown);
            dockManager1.DockRenderer = new VisualStudio2005DockRenderer();
            dockManager1.TabbedMdiContainerTabStripRenderer = new VisualStudio2005DocumentWindowTabStripRenderer();
            dockManager1.ToolWindowContainerTabStripRenderer = new VisualStudio2005ToolWindowTabStripRenderer();
            this.schemaExplorer1.ConnectDatasource += new EventHandler(this.schemaExplorer1_ConnectDatasource);
            this.schemaExplorer1.RefreshDatasource += new EventHandler(this.schemaExplorer1_RefreshDatasource);
            this.Canvas.EntityAdded += new DesignCanvas.EntityEventHandler(Canvas_EntityAdded);
            this.Load += new EventHandler(FMain_Load);
            
            // State is still None at this point, so all six managed commands start disabled.
            this.UpdateApplicationStatus();
            this.DisplayTrialLicense();
        }

        #region Events

        private void schemaExplorer1_RefreshDatasource(object sender, EventArgs e)
        {
            this.RefreshSchemaView(); 
        }

        /// <summary>
        /// Connecting a data source from the explorer runs the same action as the File.New menu
        /// command.
        /// </summary>
        private void schemaExplorer1_ConnectDatasource(object sender, EventArgs e)
        {
            UIAction action = ActionFactory.GetAction("File.New");
            action.ExecuteAppAction(this);
        }

        void FMain_Load(object sender, EventArgs e)
        {
            this.Show();
        }

        void Canvas_EntityAdded(object sender, EventArgs e, Entity entity)
        {
            UpdateApplicationStatus();
        }

        #endregion

        #endregion

        #region IUIContext

        #region MainForm

        /// <summary>
        /// This Is Used By the Dialogs As A Owner Handle
        /// </summary>
        public Control MainForm
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region ResetEnvironment

        /// <summary>
        /// Replaces Project.Current with a new Project and clears the file names, editor text,
        /// canvas and explorer. It then sets the state to None and refreshes, which disables all
        /// six managed commands.
        /// </summary>
        public void ResetEnvironment()
        {
            Project.Current = new Project();
            CurrentFileName = null;
            CurrentOutputFileName = null;
            this.Editor.Document.Text = string.Empty;
            this.Canvas.Clear();
            this.schemaExplorer1.Clear();
            CurrentState = APP_STATE.None;
            UpdateApplicationStatus();
        }

        #endregion

        #region UpdateApplicationStatus

        /// <summary>
        /// For example, a CurrentFileName ending in Sales.xml gives a title of ApplicationName
        /// followed by " [Sales.xml]", because only Path.GetFileName of the path is shown.
        /// </summary>
        public void UpdateApplicationStatus()
        {
            #region Set Title

            if (!string.IsNullOrEmpty(CurrentFileName))
            {
                this.Text = string.Format("{0} [{1}]", Resources.ApplicationName, Path.GetFileName(CurrentFileName));
            }
            else
            {
                this.Text = Resources.ApplicationName;
            }
            #endregion

            // Commands are looked up by Category.Name keys that must match the category and name
            // given to the BarButtonCommand constructors in InitializeComponent. In Connected,
            // Build and Properties need SystemProperties, Save and SaveAs need a Connection, and
            // CreateEntityfromSQL needs a Database connection. In Build, the first four commands
            // are enabled unconditionally.
            switch (CurrentState)
            {
                case APP_STATE.Connected:
                    this.barManager1.Commands["Build.BuildBDCXml"].Enabled = (Project.Current.SystemProperties != null);
                    this.barManager1.Commands["File.SaveBDCXml"].Enabled = false;
                    this.barManager1.Commands["File.Save"].Enabled = false;
                    this.barManager1.Commands["File.SaveAs"].Enabled = false;
                    this.barManager1.Commands["Tools.CreateEntityfromSQL"].Enabled = false;
                    this.barManager1.Commands["Edit.Properties"].Enabled = (Project.Current.SystemProperties != null);

                    if (Project.Current.Connection != null)
                    {
                        this.barManager1.Commands["Tools.CreateEntityfromSQL"].Enabled = (Project.Current.Connection.TheConnectionType == ConnectionObject.ConnectionType.Database);
                        this.barManager1.Commands["File.Save"].Enabled = true;
                        this.barManager1.Commands["File.SaveAs"].Enabled = true;
                    }
                    
                    break;

                case APP_STATE.Build:
                    this.barManager1.Commands["Build.BuildBDCXml"].Enabled = true;
                    this.barManager1.Commands["File.SaveBDCXml"].Enabled = true;
                    this.barManager1.Commands["File.Save"].Enabled = true;
                    this.barManager1.Commands["File.SaveAs"].Enabled = true;
                    this.barManager1.Commands["Tools.CreateEntityfromSQL"].Enabled = false;
                    this.barManager1.Commands["Edit.Properties"].Enabled = (Project.Current.SystemProperties != null);

                    if (Project.Current.Connection != null)
                    {
                        this.barManager1.Commands["Tools.CreateEntityfromSQL"].Enabled = (Project.Current.Connection.TheConnectionType == ConnectionObject.ConnectionType.Database);
                        this.barManager1.Commands["File.Save"].Enabled = true;
                        this.barManager1.Commands["File.SaveAs"].Enabled = true;
                    }
                    
                    break;

                case APP_STATE.None:
                default:
                    this.barManager1.Commands["Build.BuildBDCXml"].Enabled = false;
                    this.barManager1.Commands["File.SaveBDCXml"].Enabled = false;
                    this.barManager1.Commands["File.Save"].Enabled = false;
                    this.barManager1.Commands["File.SaveAs"].Enabled = false;
                    this.barManager1.Commands["Tools.CreateEntityfromSQL"].Enabled = false;
                    this.barManager1.Commands["Edit.Properties"].Enabled = false;
                    break;
            }
        }

        #endregion

        #region RefreshSchemaView

        public void RefreshSchemaView()
        {
            this.schemaExplorer1.RefreshView();
        }

        #endregion

        #region SetTab

        public void SetTab(int index)
        {
            this.designWorkspace1.SetTab(index);
        }

        #endregion

        #region IsDirty

        /// <summary>
        /// Returns true in every case, whatever the project state.
        /// </summary>
        public bool IsDirty()
        {
            return true;
        }

        #endregion

        #region Close

        /// <summary>
        /// Explicit interface implementation that lets actions close the window. Form.Close raises
        /// FormClosing, which runs the File.Close action.
        /// </summary>
        void IUIContext.Close()
        {
            this.Close();
        }

        #endregion

        #endregion

        #region UI

        #region Menu.OnCommnadClick

        /// <summary>
        /// The action name is the clicked command's FullName, the same key form the Commands
        /// indexer uses above. The action's result is ignored here.
        /// </summary>
        private void barManager1_CommandClick(object sender, BarCommandLinkEventArgs e)
        {
            UIAction action = ActionFactory.GetAction(e.Command.FullName);
            action.ExecuteAppAction(this);
        }

        #endregion
        #region FormClosing

        /// <summary>
        /// When MUST_ABORT is set, nothing runs, neither File.Close nor the settings save.
        /// </summary>
        private void FMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!MUST_ABORT)
            {
                UIAction action = ActionFactory.GetAction("File.Close");
                // Any result other than Success keeps the form open; the window settings below are
                // saved in both cases.
                if (action.ExecuteAppAction(this) != UIActionResult.Success)
                {
                    e.Cancel = true;
                }

                // Save Global App Settings.
                try
                {
                    Studio.Global.Instance.ApplicationSettings.FormWindowState = WindowState;
                    // Size and Location are stored only in the Normal state, so the bounds of a
                    // maximized or minimized window never overwrite the restored bounds.
                    if (WindowState == FormWindowState.Normal)
                    {
                        Studio.Global.Instance.ApplicationSettings.Size = Size;
                        Studio.Global.Instance.ApplicationSettings.Location = Location;
                    }

                    Studio.Global.Instance.ApplicationSettings.Save();
                } catch
                {
                }
            }
        }

        #endregion
        #endregion

        #region Form Controls

        public void InitializeLicense()
        {
            // Validate License
            try
            {
                // If Validate or the cast throws, the catch leaves _License null and OK_TO_GO
                // false, and the trial dialog decides what happens next.
                _License = (StdEditionLicense)LicenseManager.Validate(typeof(FMain), this);
                OK_TO_GO = true;
            }
            catch
            {
            }
        }

        public void DisplayTrialLicense()
        {
            // The form is shown before the modal dialog so the dialog has a visible owner. A
            // Cancel result exits the application, an OK result sets OK_TO_GO, and any other
            // result changes neither flag.
            if (_License is TrialLicense || _License == null)
            {
                this.Show();
                using (FTrialDisplay licenseDlg = new FTrialDisplay(_License, Resources.ApplicationName))
                {
                    DialogResult result = licenseDlg.ShowDialog(this);
                    if (result == DialogResult.Cancel)
                    {
                        MUST_ABORT = true;
                        Application.Exit();
                    }

                    if (result == DialogResult.OK)
                    {
                        OK_TO_GO = true;
                    }
                }
            }
        }

        #endregion

        #region Shortcuts

        /// <summary>
        /// Runs before focused child controls such as the SyntaxEditor see the key, and returning
        /// true marks the key as handled. These actions are run directly, without checking whether
        /// the matching bar command is enabled. Both Ctrl+F and Ctrl+H map to Edit.Find.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.S | Keys.Control))
            {
                UIAction action = ActionFactory.GetAction("File.Save");
                action.ExecuteAppAction(this);
                return true;
            }

            if (keyData == (Keys.O | Keys.Control))
            {
                UIAction action = ActionFactory.GetAction("File.Open");
                action.ExecuteAppAction(this);
                return true;
            }

            if (keyData == (Keys.F | Keys.Control) || keyData == (Keys.H | Keys.Control))
            {
                UIAction action = ActionFactory.GetAction("Edit.Find");
                action.ExecuteAppAction(this);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion
    }
}
