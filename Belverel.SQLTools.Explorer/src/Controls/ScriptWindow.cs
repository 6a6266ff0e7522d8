/*
 * Base class for a script editing tab. It holds the tab title, the file name, the dirty and
 * template flags, and the results window that runs queries. Here the server, database and editor
 * properties return null and the Set methods do nothing, so a derived class must override them to
 * supply a real editor. Queries go from Execute into the ResultsWindow. Editor changes reach
 * Editor_TextChanged, which marks the window dirty and fires UpdateView.
 */
using ActiproSoftware.SyntaxEditor;
using Belverel.SQLTools.Common;
using System;
using System.Windows.Forms;

namespace Belverel.SQLTools.Controls
{
    public class ScriptWindow : StdControl
    {
        /// <summary>
        /// Raised after each editor change. Because it is a public delegate field rather than an
        /// event, any holder can assign or clear it, not only add handlers.
        /// </summary>
        public EventHandler UpdateView;

        protected string _title = string.Empty;
        protected string _fileName = string.Empty;
        protected ResultsWindow _resultsWindow;
        protected bool _activeWindow;
        protected bool _dirty;
        protected bool _isTemplate;

        #region Properties

        public string Title
        {
            get { return _title; }
            set 
            {
                // The hosting tab is looked up by the old title, so the tab page must be renamed
                // before _title is overwritten. For example, renaming 'Query1' to 'Orders' looks
                // up page 'Query1'.
                if (Parent is Crownwood.DotNetMagic.Controls.TabControl)
                {
                    var tabctrl = Parent as Crownwood.DotNetMagic.Controls.TabControl;
                    if (tabctrl != null) tabctrl.TabPages[_title].Title = value;
                }
                _title = value; 
            }
        }

        public virtual string FileName
        {
            get { return _fileName; }
            set 
            { 
                _fileName = value;
                // The name is stored first, so the OnFileLoaded hook sees the new value through
                // FileName as well as through its argument.
                OnFileLoaded(_fileName);
            }
        }

        public bool IsDirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                _dirty = value;
            }
        }

        public bool IsTemplate
        {
            get
            {
                return _isTemplate;
            }
            set
            {
                _isTemplate = value;
                
                // While IsTemplate is true the server and database pickers are disabled, and
                // setting it to false enables them again. The null checks cover the base class,
                // where both pickers return null.
                if(Servers != null)
                    Servers.Enabled = !value;

                if(Databases != null)
                    Databases.Enabled = !value;
            }

        }

        public ResultsWindow ResultsWindow
        {
            get
            {
                return _resultsWindow;
            }
            set
            {
                _resultsWindow = value;
            }   
        }

        public bool ActiveWindow
        {
            get { return _activeWindow; }
            set { _activeWindow = value; }
        }

        public virtual string ServerName
        {
            get
            {
                return null;
            }
        }
        
        public virtual ToolStripComboBox Servers
        {
            get
            {
                return null;
            }
        }

        public virtual ToolStripComboBox Databases
        {
            get
            {
                return null;
            }
        }

        public virtual SyntaxEditor Editor
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region .ctor
        public ScriptWindow()
        {

        }

        public ScriptWindow(string fullName)
            : base(fullName)
        {
        }

        #endregion

        #region Actions
        
        public virtual void SetDatabase(string databaseName)
        {

        }

        public virtual void SetServer(string serverName)
        {

        }

        public virtual void SetLanguage(string lang)
        {
            
        }

        public virtual void SetFont(string FontFamily, int FontSize)
        {

        }

        public void Execute()
        {
            // Hands off to the attached ResultsWindow's own Execute. With no results window
            // attached, the call does nothing.
            if (ResultsWindow != null)
            {
                ResultsWindow.Execute();
            }
        }

        public virtual void Execute(SqlServer server, ResultsWindow results)
        {

        }

        public virtual void Execute(SqlDatabase database, ResultsWindow results, string OleDbCommandText)
        {
            // The results window stays stored on this script window, so later parameterless
            // Execute calls reuse it.
            this.ResultsWindow = results;
            this.Execute(database, OleDbCommandText);
        }

        public virtual void Execute(SqlDatabase database, string OleDbCommandText)
        {
            if (ResultsWindow != null)
            {
                // With no results window attached nothing runs. The 'Query' argument is passed
                // through unchanged.
                ResultsWindow.Execute(database, OleDbCommandText, "Query");
            }
        }

        #endregion

        #region Helper

        protected virtual void OnFileLoaded(string fileName)
        {
         
        }

        #endregion

        #region Events

        protected void Editor_TextChanged(object sender, DocumentModificationEventArgs e)
        {
            IsDirty = true;
            if (UpdateView != null) UpdateView(this, EventArgs.Empty);
        }

        #region EditorFunctions

        /// <summary>
        /// The clipboard handlers act on the editor's selected view, so they need a derived class
        /// whose Editor is not null.
        /// </summary>
        protected void Edit_Cut(object sender, EventArgs e)
        {
            Editor.SelectedView.CutToClipboard();
        }

        protected void Edit_Copy(object sender, EventArgs e)
        {
            Editor.SelectedView.CopyToClipboard();
        }

        protected void Edit_Paste(object sender, EventArgs e)
        {
            Editor.SelectedView.PasteFromClipboard();
        }

        protected void Edit_SelectAll(object sender, EventArgs e)
        {
            Editor.SelectedView.Selection.SelectAll();
        }

        #endregion

        #endregion
    }
}
