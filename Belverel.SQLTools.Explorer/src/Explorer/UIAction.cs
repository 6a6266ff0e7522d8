/*
 * Turns menu and toolbar commands into work on the connected SQL Server, its databases and their
 * objects, and on the editor, results and designer windows. ExecuteAppAction is the single entry
 * point: it switches on the UIState's Action, calls the matching handler, and then refreshes the
 * main form's window list. Toolbar commands and follow-up refreshes come back through
 * ExecuteAppAction with a copied state that carries a different action. The handlers share one
 * UIWindowManager, which creates, finds and tracks the script, results, template and designer
 * windows. Whole-database scripting runs on a worker delegate while a modal progress dialog waits
 * for it.
 */
using System;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using static Belverel.SQLTools.Common.SqlObject;
using Belverel.SQLTools.Common.TemplateEngine;
using Belverel.SQLTools.Controls;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Every handler reads its context (main form, schema tree, selected node, server, template
    /// tree) from the UIState it is given. The only state this class keeps is the window manager.
    /// </summary>
    class UIAction
    {
        /// <summary>
        /// The one window manager used by every handler. Options and the save commands read its
        /// ScriptWindows list to find the open editors and the active one.
        /// </summary>
        public UIWindowManager WindowManager = new UIWindowManager();

        /// <summary>
        /// Entry point for each menu, toolbar and context action. It is re-entered for follow-up
        /// work (toolbar mapping, refresh after create, attach, restore, detach or drop), so each
        /// nested call gets its own error box and cursor reset.
        /// </summary>
        public void ExecuteAppAction(UIState state)
        {
            try
            {
                // The selected tree node's info. Many handlers need it, but some take their
                // context only from state.Schema or state.SqlServer.
                NodeInfo nInfo = state.NodeInfo;

                switch (state.Action)
                {
                    // Toolbar buttons are generic. ToolbarCommand maps them to a type-specific
                    // command and re-enters this method. The early return skips the
                    // UpdateWindowList below because the nested call has already done it. The
                    // finally block still runs.
                    case MenuActionCommand.ToolbarOpen:
                    case MenuActionCommand.ToolbarDesign:
                    case MenuActionCommand.ToolbarAlter:
                    case MenuActionCommand.ToolbarScript:
                    case MenuActionCommand.ToolbarDrop:
                    case MenuActionCommand.ToolbarSelectTops:
                    case MenuActionCommand.ToolbarCreate:
                        ToolbarCommand(state, nInfo);
                        return;
                    case MenuActionCommand.RefreshServerLog:
                        RefreshServerLog(state);
                        break;
                    case MenuActionCommand.ViewServerLog:
                        ViewServerLog(state);
                        break;
                    case MenuActionCommand.ProcedureDrops:
                        ProcedureDrops(state);
                        break;
                    case MenuActionCommand.FunctionDrops:
                        FunctionDrops(state);
                        break;
                    case MenuActionCommand.ViewDrops:
                        ViewDrops(state);
                        break;
                    case MenuActionCommand.TableDrops:
                        TableDrops(state);
                        break;
                    case MenuActionCommand.DatabaseScript:
                        DatabaseScript(state);
                        break;
                    case MenuActionCommand.FilePrintOptions:
                        FilePrintOptions(state);
                        break;
                    case MenuActionCommand.FilePrintPreview:
                        FilePrintPreview(state);
                        break;
                    case MenuActionCommand.FilePrint:
                        FilePrint(state);
                        break;
                    case MenuActionCommand.DatabaseImportTables:
                        DatabaseImportTables(state);
                        break;
                    case MenuActionCommand.DatabaseDifference:
                        DatabaseDifference(state);
                        break;
                    case MenuActionCommand.DatabaseDataDifference:
                        DatabaseDataDifference(state);
                        break;
                    case MenuActionCommand.ToolsNewGuid:
                        ToolsNewGuid(state);
                        break;
                    case MenuActionCommand.SelectWindow:
                        SelectWindow(state);
                        break;
                    case MenuActionCommand.ServerRemove:
                        ServerRemove(state);
                        break;
                    case MenuActionCommand.ViewSchemaWindow:
                        ShowSchemaWindow(state);
                        break;
                    case MenuActionCommand.ViewTemplateWindow:
                        ShowTemplateWindow(state);
                        break;
                    case MenuActionCommand.ImportDataSet:
                        ImportDataSet(state);
                        break;
                    case MenuActionCommand.EditCopy:
                        EditCopy(state);
                        break;
                    case MenuActionCommand.EditPaste:
                        EditPaste(state);
                        break;
                    case MenuActionCommand.EditCut:
                        EditCut(state);
                        break;
                    case MenuActionCommand.FileNew:
                        FileNew(state);
                        break;
                    case MenuActionCommand.FileConnect:
                        FileConnect(state);
                        break;
                    case MenuActionCommand.FileServerConnectProperties:
                        FileServerConnectProperties(state, nInfo);
                        break;
                    case MenuActionCommand.FileServerConnect:
                        FileServerConnect(state);
                        break;
                    case MenuActionCommand.FileServerRefresh:
                        FileRefresh(state);
                        break;
                    case MenuActionCommand.FileExit:
                        FileExit(state);
                        break;
                    case MenuActionCommand.OperationClear:
                        QueryClear(state);
                        break;
                    case MenuActionCommand.SqlExecute:
                        QueryRun(state);
                        break;
                    case MenuActionCommand.OperationAbout:
                        HelpAbout(state);
                        break;
                    case MenuActionCommand.OperationWebsite:
                        HelpWebsite();
                        break;
                    case MenuActionCommand.HelpOnline:
                        HelpOnline();
                        break;
                    case MenuActionCommand.HelpBuyOnline:
                        HelpBuyOnline();
                        break;
                    case MenuActionCommand.HelpFile:
                        HelpFile();
                        break;
                    case MenuActionCommand.HelpReference:
                        HelpReference();
                        break;
                    case MenuActionCommand.ServerLogins:
                        ServerLogins(state);
                        break;
                    case MenuActionCommand.ServerDatabases:
                        ServerDatabases(state);
                        break;
                    case MenuActionCommand.DatabaseUsers:
                        DatabaseUsers(state);
                        break;
                    case MenuActionCommand.DatabaseRoles:
                        DatabaseRoles(state);
                        break;
                    case MenuActionCommand.DatabaseBackup:
                        DatabaseBackup(state);
                        break;
                    case MenuActionCommand.DatabaseRestore:
                        DatabaseRestore(state);
                        break;
                    case MenuActionCommand.TemplateDesign:
                        TemplateDesign(state);
                        break;
                    case MenuActionCommand.TemplateDelete:
                        TemplateDelete(state);
                        break;
                    case MenuActionCommand.TemplateNew:
                        TemplateNew(state);
                        break;
                    case MenuActionCommand.RefreshSchema:
                    case MenuActionCommand.DatabaseRefresh:
                        DatabaseRefresh(state);
                        break;
                    case MenuActionCommand.RefreshDatabaseObjects:
                        ServerRefresh(state);
                        break;
                    case MenuActionCommand.TableNew:
                        TableNew(state, nInfo);
                        break;
                    case MenuActionCommand.TableDesign:
                        TableDesign(state, nInfo);
                        break;
                    case MenuActionCommand.ViewDesign:
                    case MenuActionCommand.ProcedureDesign:
                    case MenuActionCommand.FunctionDesign:
                    case MenuActionCommand.TriggerDesign:
                        // Views, procedures, functions and triggers all open an ALTER script for
                        // the object found from the node. If GetSqlObjectFromName finds nothing,
                        // ScriptAlterSqlObject does nothing.
                        ScriptAlterSqlObject(state, Global.GetSqlObjectFromName(state.Schema.Database, nInfo));
                        break;
                    case MenuActionCommand.DataBaseDesign:
                        ScriptAlterSqlObject(state, Global.GetSqlObjectFromName(state.Schema.Database, nInfo));
                        break;
                    case MenuActionCommand.TableScript:
                    case MenuActionCommand.ViewScript:
                    case MenuActionCommand.ProcedureScript:
                    case MenuActionCommand.TriggerScript:
                        // Opens the CREATE script (Script rather than ScriptAlter) of the object
                        // resolved from the node, in a new script window.
                        ScriptSqlObject(state, Global.GetSqlObjectFromName(state.Schema.Database, nInfo));
                        break;
                    case MenuActionCommand.DatabaseScriptObject:
                        ScriptSqlObject(state, Global.GetSqlObjectFromName(state.Schema.Database, nInfo));
                        break;
                    case MenuActionCommand.TableExecuteRows:
                    case MenuActionCommand.ViewExecuteRows:
                        RunDefaultAction(state, state.Schema.Database, nInfo);
                        break;
                    case MenuActionCommand.TableExecuteRowsTop10:
                        // The fixed row counts 10, 100 and 1000 go into the database's own SELECT
                        // TOP N template in RunDefaultAction2.
                        RunDefaultAction2(state, state.Schema.Database, nInfo, 10);
                        break;
                    case MenuActionCommand.TableExecuteRowsTop100:
                        RunDefaultAction2(state, state.Schema.Database, nInfo, 100);
                        break;
                    case MenuActionCommand.TableExecuteRowsTop1000:
                        RunDefaultAction2(state, state.Schema.Database, nInfo, 1000);
                        break;
                    case MenuActionCommand.TableExecuteRowsTopPer25:
                        // The values 25, 50 and 75 are percentages. RunDefaultAction3 builds a TOP
                        // n PERCENT query from them.
                        RunDefaultAction3(state, state.Schema.Database, nInfo, 25);
                        break;
                    case MenuActionCommand.TableExecuteRowsTopPer50:
                        RunDefaultAction3(state, state.Schema.Database, nInfo, 50);
                        break;
                    case MenuActionCommand.TableExecuteRowsTopPer75:
                        RunDefaultAction3(state, state.Schema.Database, nInfo, 75);
                        break;
                    case MenuActionCommand.DatabaseNew:
                        DatabaseNew(state);
                        break;
                    case MenuActionCommand.DatabaseAttach:
                        DatabaseAttach(state);
                        break;
                    case MenuActionCommand.DatabaseDetach:
                        DatabaseDetach(state, nInfo);
                        break;
                    case MenuActionCommand.DatabaseDrop:
                        DatabaseDrop(state, nInfo);
                        break;
                    case MenuActionCommand.TableDrop:
                    case MenuActionCommand.ViewDrop:
                    case MenuActionCommand.ProcedureDrop:
                    case MenuActionCommand.FunctionDrop:
                        ObjectDrop(state, nInfo);
                        break;
                    case MenuActionCommand.TriggerDrop:
                        TriggerDrop(state, nInfo);
                        break;
                    case MenuActionCommand.Templates:
                        Templates(state, nInfo);
                        break;
                    case MenuActionCommand.FileOpen:
                        FileOpen(state);
                        break;
                    case MenuActionCommand.QueryDesign:
                        QueryDesign(state);
                        break;
                    case MenuActionCommand.EditFindReplace:
                        EditFindReplace(state);
                        break;
                    case MenuActionCommand.FileSave:
                        FileSave(state);
                        break;
                    case MenuActionCommand.FileSaveAs:
                        FileSaveAs(state);
                        break;
                    case MenuActionCommand.OperationOptions:
                        Options(state);
                        break;
                    case MenuActionCommand.ServerRename:
                        ServerRename(state);
                        break;
                    case MenuActionCommand.TableDesignIndexes:
                        TableDesignIndexes(state, nInfo);
                        break;
                    case MenuActionCommand.TableDesignConstraints:
                        TableDesignConstraints(state, nInfo);
                        break;
                    case MenuActionCommand.TableDesignForeignKeys:
                        TableDesignForeignKeys(state, nInfo);
                        break;
                    case MenuActionCommand.RefreshTableObject:
                        TableRefresh(state, nInfo);
                        break;
                    case MenuActionCommand.ServerProcesses:
                        ServerProcesses(state, nInfo);
                        break;
                    default:
                        // Any action with no case here only gets an information box naming the
                        // action. Nothing else happens.
                        MessageBox.Show(state.MainForm, "TODO: " + state.Action, state.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        break;
                }

                // Runs after every handled action so that the window list reflects any windows a
                // handler opened, retitled or closed.
                state.MainForm.UpdateWindowList();
            }
            catch (Exception ex)
            {
                // Any exception from a handler, including one rethrown from a worker thread by
                // EndInvoke, is shown as an error box. It does not propagate to the caller.
                MessageBox.Show(state.MainForm, ex.Message, state.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // Handlers set the wait cursor and reset it themselves only on success. This reset
                // ensures the cursor is restored even after an exception.
                state.MainForm.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The object buttons of the main toolbar run the command of the same kind for the type of
        /// the selected object, e.g. Design on a view runs ViewDesign.
        /// </summary>
        private void ToolbarCommand(UIState state, NodeInfo nInfo)
        {
            // With no selected node there is no object type to map, so the button does nothing.
            if (nInfo == null)
                return;

            // Stays null when a type/button pair has no mapping. Examples are Alter on a table,
            // Create on a view, and every button on a function or database node. Such presses are
            // ignored.
            MenuActionCommand? command = null;
            switch (nInfo.ObjectType)
            {
                case SqlObjectType.Table:
                    switch (state.Action)
                    {
                        // Tables are the only type with a mapping for SelectTops (100 rows) and
                        // for Create.
                        case MenuActionCommand.ToolbarOpen: command = MenuActionCommand.TableExecuteRows; break;
                        case MenuActionCommand.ToolbarSelectTops: command = MenuActionCommand.TableExecuteRowsTop100; break;
                        case MenuActionCommand.ToolbarDesign: command = MenuActionCommand.TableDesign; break;
                        case MenuActionCommand.ToolbarScript: command = MenuActionCommand.TableScript; break;
                        case MenuActionCommand.ToolbarDrop: command = MenuActionCommand.TableDrop; break;
                        case MenuActionCommand.ToolbarCreate: command = MenuActionCommand.TableNew; break;
                    }
                    break;
                case SqlObjectType.View:
                    switch (state.Action)
                    {
                        case MenuActionCommand.ToolbarOpen: command = MenuActionCommand.ViewExecuteRows; break;
                        case MenuActionCommand.ToolbarDesign:
                        case MenuActionCommand.ToolbarAlter: command = MenuActionCommand.ViewDesign; break;
                        case MenuActionCommand.ToolbarScript: command = MenuActionCommand.ViewScript; break;
                        case MenuActionCommand.ToolbarDrop: command = MenuActionCommand.ViewDrop; break;
                    }
                    break;
                case SqlObjectType.Procedure:
                    switch (state.Action)
                    {
                        // A procedure has no data to open, so Open behaves like Design and shows
                        // its ALTER script.
                        case MenuActionCommand.ToolbarOpen:
                        case MenuActionCommand.ToolbarDesign:
                        case MenuActionCommand.ToolbarAlter: command = MenuActionCommand.ProcedureDesign; break;
                        case MenuActionCommand.ToolbarScript: command = MenuActionCommand.ProcedureScript; break;
                        case MenuActionCommand.ToolbarDrop: command = MenuActionCommand.ProcedureDrop; break;
                    }
                    break;
                case SqlObjectType.Trigger:
                    switch (state.Action)
                    {
                        case MenuActionCommand.ToolbarOpen:
                        case MenuActionCommand.ToolbarDesign:
                        case MenuActionCommand.ToolbarAlter: command = MenuActionCommand.TriggerDesign; break;
                        case MenuActionCommand.ToolbarScript: command = MenuActionCommand.TriggerScript; break;
                        case MenuActionCommand.ToolbarDrop: command = MenuActionCommand.TriggerDrop; break;
                    }
                    break;
            }

            // The copied state carries a non-toolbar command. The nested ExecuteAppAction
            // therefore goes straight to a real handler, and the recursion is at most one level
            // deep.
            if (command.HasValue)
                ExecuteAppAction(state.Copy(command.Value));
        }

        /// <summary>
        /// Only the table list is passed through DependsHelper.GetOrderedCollection. The view,
        /// function and procedure lists are passed to the drop dialog as the database holds them.
        /// </summary>
        private static void TableDrops(UIState state)
        {

            DependsHelper helper = new DependsHelper();

            using (FObjectDrop fDrop = new FObjectDrop(helper.GetOrderedCollection(state.Schema.Database.UserTables)))
            {
                // The schema tree is rebuilt only when the dialog returns OK. On Cancel the tree
                // is left as it was.
                if (fDrop.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    state.MainForm.UpdateSchema(state.Schema.Database);
                }
            }
        }

        private static void ViewDrops(UIState state)
        {
            // Views come from the database's per-type object collection, indexed by SqlObjectType.
            using (FObjectDrop fDrop = new FObjectDrop(state.Schema.Database.Objects[SqlObjectType.View]))
            {
                if (fDrop.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    state.MainForm.UpdateSchema(state.Schema.Database);
                }
            }

        }

        private static void FunctionDrops(UIState state)
        {
            using (FObjectDrop fDrop = new FObjectDrop(state.Schema.Database.Objects[SqlObjectType.Function]))
            {
                if (fDrop.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    state.MainForm.UpdateSchema(state.Schema.Database);
                }
            }

        }

        private static void ProcedureDrops(UIState state)
        {
            // Routines load as StoredProcedure objects (as runtemplate reads them); Procedure is only a tree node type.
            using (FObjectDrop fDrop = new FObjectDrop(state.Schema.Database.Objects[SqlObjectType.StoredProcedure]))
            {
                if (fDrop.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    state.MainForm.UpdateSchema(state.Schema.Database);
                }
            }

        }

        /// <summary>
        /// Renders the template named by state.Name into a new script window. The selected node's
        /// object is passed in the table, view or procedure argument slot. The window is created
        /// and given its server and database before rendering, so it stays open even if rendering
        /// fails.
        /// </summary>
        private void Templates(UIState state, NodeInfo nInfo)
        {
            // Without a loaded template collection the command does nothing and no window is
            // created.
            if (Global.Templates != null)
            {
                ScriptWindow sw = WindowManager.CreateNewScriptWindow(state);

                // The server context is set only when the schema has a server with a connection.
                // Otherwise the window opens without one.
                if (state.Schema.Server != null && state.Schema.Server.Connection != null)
                {
                    sw.SetServer(state.Schema.Server.Connection.Name);
                }

                if (state.Schema.Database != null)
                {
                    sw.SetDatabase(state.Schema.Database.Name);
                }

                try
                {
                    StreamWriterTemplateBase template = Global.Templates.GetTemplate(state.Name);
                    //Set the Author and Email
                    template.Author = Global.ApplicationSettings.Author;
                    template.Email = Global.ApplicationSettings.Email;
                    // The editor's highlighting language is taken from the template's declared
                    // Language, not from its output.
                    sw.SetLanguage(Global.Templates[state.Name].Language);

                    // RenderTemplate takes the database followed by table, view and procedure
                    // slots. Only the slot matching the node type is filled. The `as` casts leave
                    // the slot null if the resolved object is of another class.
                    switch (nInfo.ObjectType)
                    {
                        case SqlObjectType.Table:
                        case SqlObjectType.TemporayTable:
                        case SqlObjectType.SystemTable:
                            sw.Editor.Text = template.RenderTemplate(state.Schema.Database, Global.GetSqlObjectFromName(state.Schema.Database, nInfo) as SqlTable, null, null);
                            break;
                        case SqlObjectType.Procedure:
                        case SqlObjectType.ExtendedProcedure:
                            sw.Editor.Text = template.RenderTemplate(state.Schema.Database, null, null, Global.GetSqlObjectFromName(state.Schema.Database, nInfo) as SqlStoredProcedure);
                            break;
                        case SqlObjectType.View:
                        case SqlObjectType.SystemView:
                        case SqlObjectType.ViewText:
                            sw.Editor.Text = template.RenderTemplate(state.Schema.Database, null, Global.GetSqlObjectFromName(state.Schema.Database, nInfo) as SqlView, null);
                            break;
                        default:
                            // Any other node type, such as a database or a folder node, renders
                            // with only the database.
                            sw.Editor.Text = template.RenderTemplate(state.Schema.Database, null, null, null);
                            break;
                    }
                }
                catch (TemplateEngineCompilationException ex)
                {
                    // When the template's generated code fails to compile, the editor shows that
                    // generated source with C# highlighting. The error box then lists each
                    // compiler error on its own line.
                    sw.Editor.Text = ex.SourceCode;
                    sw.SetLanguage("C#");
                    string Errormessage = string.Empty;
                    foreach (System.CodeDom.Compiler.CompilerError e in ex.CompilerResults.Errors)
                    {
                        Errormessage += e.ToString() + "\n";
                    }
                    MessageBox.Show(state.MainForm, Errormessage, state.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                catch (Exception ex)
                {
                    // Other failures go up to ExecuteAppAction, which shows them in an error box.
                    throw ex;
                }
            }
        }

        private void QueryClear(UIState state)
        {
            // Clears the text of the editor that the window manager reports as active. Nothing is
            // asked or saved first.
            ScriptWindow sw = WindowManager.GetActiveScriptWindow(state);
            sw.Editor.Text = string.Empty;
        }

        private void FileExit(UIState state)
        {
            state.MainForm.Close();
        }

        private void FileRefresh(UIState state)
        {
            // Only a state that passes Validate triggers the refresh. The refresh is routed
            // through the main form's own handler with RefreshDatabaseObjects.
            if (state.Validate())
            {
                state.MainForm.MenuActionHandler(MenuActionCommand.RefreshDatabaseObjects);
            }
        }

        #region File

        private void FileServerConnect(UIState state)
        {
            // The stored connection named by state.Name is added again and the list is saved, and
            // only then is that connection looked up once more to build the live server.
            Global.SqlServers.AddNew(Global.SqlServers.GetByConnectionName(state.Name));
            Global.SqlServers.Save();

            // The main form's server must be set before RefreshView so the tree shows this server.
            // Menus and the toolbar are rebuilt afterwards to match the new connection.
            state.MainForm.SqlServer = Global.SqlServers.GetByConnectionName(state.Name).GetServer();
            state.Schema.RefreshView();
            state.MainForm.SetupDefaultMenus();
            state.MainForm.SetupDefaultToolBar();
        }
        
        private void FileServerConnectProperties(UIState state, NodeInfo nInfo)
        {
            if (state.Schema.SelectedNode != null)
            {
                // Walks from the selected tree node up to the server that owns it, so the
                // properties dialog can be opened from any node under a server.
                SqlServer server = nInfo.WalkForServer(state.Schema.SelectedNode);

                if (server != null)
                {
                    using (FConnect2 fServerConnect = new FConnect2(server.Connection))
                    {
                        if (fServerConnect.ShowDialog(state.MainForm) == DialogResult.OK)
                        {

                            // The dialog's result may be null even after OK. In that case nothing
                            // is added or changed.
                            SqlServerConnection sc = fServerConnect.GetConnection();
                            if (sc != null)
                            {
                                Global.SqlServers.AddNew(sc);
                                Global.SqlServers.Save();

                                state.MainForm.SqlServer = sc.GetServer();
                                // Unlike FileServerConnect, the database cache of the newly built
                                // server is saved before the tree is refreshed.
                                state.MainForm.SaveDatabaseCache(state.MainForm.SqlServer);
                                state.Schema.RefreshView();
                                state.MainForm.SetupDefaultMenus();
                                state.MainForm.SetupDefaultToolBar();
                            }
                        }
                    }
                }
            }
        }

        private void SelectWindow(UIState state)
        {
            // Visits every tab group leaf from FirstLeaf through NextLeaf and every page in each
            // one. The first StdControl whose ShortName equals state.Name is activated. If no page
            // matches, nothing changes.
            Crownwood.DotNetMagic.Controls.TabGroupLeaf tgl = state.MainForm.tabbedGroups.FirstLeaf();
            while (tgl != null)
            {
                foreach (Crownwood.DotNetMagic.Controls.TabPage tp in tgl.TabControl.TabPages)
                {
                    if (tp != null && tp.Control != null)
                    {
                        var window = tp.Control as StdControl;
                        if (window != null && window.ShortName == state.Name)
                        {
                            // The leaf is activated before its tab is selected, so the selection
                            // lands in the group that now has focus.
                            state.MainForm.tabbedGroups.ActiveLeaf = tgl;
                            tgl.TabControl.SelectedTab = tp;
                            return;
                        }
                    }
                }

                tgl = state.MainForm.tabbedGroups.NextLeaf(tgl);
            }
        }

        private void QueryRun(UIState state)
        {
            // Running needs a current server on the main form and an enabled Execute toolbar
            // button. If either is missing, the command is ignored.
            if (state.MainForm.SqlServer != null)
            {
                // The active leaf and tab are remembered so the user can be returned to them after
                // a results window is opened elsewhere.
                Crownwood.DotNetMagic.Controls.TabGroupLeaf tgl = state.MainForm.tabbedGroups.ActiveLeaf;

                Crownwood.DotNetMagic.Controls.TabPage tp = tgl.TabControl.SelectedTab;

                ToolStripButton tsb = state.MainForm.FindButton(MenuActionCommand.SqlExecute);
                if (tsb != null && tsb.Enabled)
                {
                    // When a results window itself has focus, Execute reruns its own query and no
                    // script window is used.
                    if (tp.Control is ResultsWindow r)
                    {
                        r.Execute();
                        return;
                    }

                    ScriptWindow sw = WindowManager.GetActiveScriptWindow(state);
                    if (sw.ResultsWindow == null)
                    {
                        // A missing results window is created with the script's title plus
                        // ".Results". A script titled Query1 sends its output to Query1.Results.
                        sw.ResultsWindow = WindowManager.GetNewResultsWindow(state,sw.Title + ".Results");
                    }
                    
                    // The connection is chosen by the script window's own server name, not by the
                    // tree selection, so each script runs against the server it was opened for.
                    SqlServerConnection sc = Global.SqlServers.GetByConnectionName(sw.ServerName);
                    if (sc != null)
                    {
                        sw.Execute(sc.GetServer(), sw.ResultsWindow);

                        // The link is cleared after the run, so the next execution of this script
                        // finds null and opens a fresh results window.
                        sw.ResultsWindow = null;
                        
                        //Check that our original leaf is still active when we switch back to it
                        if (state.MainForm.tabbedGroups.ActiveLeaf != tgl)
                        {
                            state.MainForm.tabbedGroups.ActiveLeaf = tgl;
                            state.MainForm.tabbedGroups.ActiveLeaf.TabControl.SelectedTab = tp;
                            if (sw != null)
                                sw.Focus();
                        }
                    }
                }

            }
        }

        private void HelpAbout(UIState state)
        {
            // The about box is shown modally, and unlike most dialogs here it is given no owner
            // window.
            using (FAbout fAbout = new FAbout())
                fAbout.ShowDialog();
        }

        private void HelpWebsite()
        {
            try
            {
                // Opens the configured web link in a browser process. Any failure to start it is
                // swallowed with no message.
                System.Diagnostics.Process.Start("iexplore.exe", Global.BelverelWebLink);
            }
            catch
            {
            }
        }

        private void HelpOnline()
        {
            try
            {
                System.Diagnostics.Process.Start("iexplore.exe", Global.BelverelHelpLink);
            }
            catch
            {
            }
        }

        private void HelpBuyOnline()
        {
            try
            {
                System.Diagnostics.Process.Start("iexplore.exe", Global.BelverelBuyLink);
            }
            catch
            {
            }
        }

        private void HelpFile()
        {
            try
            {
                // Starts the help file through the shell with its associated viewer. Failures are
                // silently ignored.
                System.Diagnostics.Process.Start(Global.BelverelHelpFile);
            }
            catch
            {
            }
        }

        private void HelpReference()
        {
            try
            {
                // The reference file path is resolved against the application directory rather
                // than the current directory.
                System.Diagnostics.Process.Start(System.IO.Path.Combine(Global.ApplicationDirectory, Global.BelverelHelpReference));
            }
            catch
            {
            }
        }

        #endregion File

        #region Server


        private void ServerLogins(UIState state)
        {
            // Logins are managed against the main form's current server, whatever node is
            // selected.
            using (FLogins fLogins = new FLogins(state.MainForm.SqlServer))
                fLogins.ShowDialog(state.MainForm);
        }

        private void ServerDatabases(UIState state)
        {
            using (FDatabases fDatabases = new FDatabases(state.MainForm.SqlServer))
                fDatabases.ShowDialog(state.MainForm);
        }

        #endregion Server

        #region Database
        private void DatabaseUsers(UIState state)
        {
            // Users need both the server and the selected database. Roles below are opened from
            // the database alone.
            using (FUsers fUsers = new FUsers(state.MainForm.SqlServer, state.Schema.Database))
                fUsers.ShowDialog(state.MainForm);
        }

        private void DatabaseRoles(UIState state)
        {
            using (FRoles fRoles = new FRoles(state.Schema.Database))
                fRoles.ShowDialog(state.MainForm);
        }

        private void DatabaseBackup(UIState state)
        {
            // Backup is run against the selected database on the main form's current server.
            using (FBackupDatabase fBackup = new FBackupDatabase(state.MainForm.SqlServer, state.Schema.Database))
                fBackup.ShowDialog(state.MainForm);
        }

        private void DatabaseRestore(UIState state)
        {
            // Only a restore that ends with OK re-enters ExecuteAppAction to reload the server's
            // database list, so a restored database appears in the tree.
            using (FRestoreDatabase fRestore = new FRestoreDatabase(state.MainForm.SqlServer))
                if (fRestore.ShowDialog(state.MainForm) == DialogResult.OK)
                    ExecuteAppAction(state.Copy(MenuActionCommand.RefreshDatabaseObjects));
        }
        #endregion Database

        #region Template

        private void TemplateDesign(UIState state)
        {
            if (state.Templates != null)
            {
                // The selected template node's Path is the full file name. If the file no longer
                // exists on disk, nothing opens.
                string fileName = state.Templates.SelectedNodeInfo.Path;
                if ((System.IO.File.Exists(fileName)))
                {
                    ScriptWindow sw = WindowManager.GetNewTemplateWindow(state, fileName);
                    sw.FileName = fileName;
                    // The file is loaded into the document of a template window keyed by its file
                    // name. The dirty flag is cleared after the load so the fresh text counts as
                    // unchanged, and IsTemplate marks the window as a template.
                    sw.Editor.Document.LoadFile(fileName);
                    sw.IsDirty = false;
                    sw.IsTemplate = true;

                    // The highlighting language is taken from the Path of the parent node's
                    // TemplateNodeInfo, which the cast requires the parent tag to be.
                    sw.SetLanguage(((TemplateNodeInfo)state.Templates.SelectedNode.Parent.Tag).Path);

                    // Tells the main form a script window changed so it can bring its menus and
                    // toolbar in line with the new active window.
                    state.MainForm.ScriptWindow_Update(sw, new EventArgs());
                }

            }
        }

        private void TemplateDelete(UIState state)
        {
            // This guard checks the global template collection, while the file and node come from
            // state.Templates.
            if (Global.Templates != null)
            {
                string fileName = state.Templates.SelectedNodeInfo.Path;
                if ((System.IO.File.Exists(fileName)))
                {
                    // The confirmation shows the template's Title, not its file path.
                    string Message = string.Format("Are you sure that you want to delete the [{0}] template?", state.Templates.SelectedNodeInfo.Title);

                    if (MessageBox.Show(state.MainForm, Message, Global.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // After the file is deleted, the parent folder node reloads its children
                        // with the force flag set, so the deleted template's node goes away.
                        System.IO.File.Delete(fileName);
                        ((TemplateNodeInfo)state.Templates.SelectedNode.Parent.Tag).LoadChildren(state.Templates.SelectedNode.Parent, true);
                    }
                }
            }
        }

        private void TemplateNew(UIState state)
        {

            using (FNewTemplate fTemplate = new FNewTemplate())
            {
                if (fTemplate.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // The new file sits in the selected folder's path, named after the dialog's
                    // template name plus ".tpl". For example, "Insert" in that folder becomes
                    // "Insert.tpl" there.
                    string fileName = System.IO.Path.Combine(state.Templates.SelectedNodeInfo.GetPath(state.Templates.SelectedNode), string.Format("{0}.tpl", fTemplate.TemplateName));

                    // If a file with that name already exists, nothing is written or opened and no
                    // message is shown.
                    if (!System.IO.File.Exists(fileName))
                    {
                        using (System.IO.FileStream fs = System.IO.File.OpenWrite(fileName))
                        {
                            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fs))
                            {
                                // Writes the directive header that every new template starts with.
                                // It declares the chosen language, inherits
                                // StreamWriterTemplateBase, references the two tool assemblies and
                                // imports their namespaces. The template engine needs this header
                                // to compile the body the user writes next.
                                writer.WriteLine("<%@ Language=\"{0}\" Inherits=\"Belverel.SQLTools.Common.TemplateEngine.StreamWriterTemplateBase\" %>", fTemplate.TemplateLanguage);
                                writer.WriteLine("<%@ Reference Assembly=\"Belverel.SQLTools.Common\" %>");
                                writer.WriteLine("<%@ Reference Assembly=\"Belverel.SQLTools.MsSql\" %>");
                                writer.WriteLine("<%@ Import Namespace=\"System.IO\" %>");
                                writer.WriteLine("<%@ Import Namespace=\"Belverel.SQLTools.Common\" %>");
                                writer.WriteLine("<%@ Import Namespace=\"Belverel.SQLTools.MsSql\" %>");
                                writer.WriteLine();
                            }

                            fs.Close();
                        }

                        // The folder node is reloaded after the file is written and closed, so the
                        // new template appears in the tree.
                        state.Templates.SelectedNodeInfo.LoadChildren(state.Templates.SelectedNode, true);

                        // The new file is then opened exactly as TemplateDesign opens an existing
                        // template.
                        ScriptWindow sw = WindowManager.GetNewTemplateWindow(state, fileName);
                        sw.FileName = fileName;
                        sw.Editor.Document.LoadFile(fileName);
                        sw.IsDirty = false;
                        sw.IsTemplate = true;

                        state.MainForm.ScriptWindow_Update(sw, new EventArgs());
                    }
                }
            }
        }
        #endregion Template

        private void DatabaseRefresh(UIState state)
        {
            if (state.Schema.Database != null)
            {
                // The database model is reloaded first, and then the tree is rebuilt from it.
                // Reversing the order would redraw stale data.
                state.Schema.Database.Refresh();
                state.Schema.Update(state.Schema.Database);
            }
        }

        private void ServerRefresh(UIState state)
        {
            if (state.Schema.Server != null)
            {
                // The server model is refreshed, its database cache is saved, and the tree is
                // updated from the server. Nothing happens if the schema has no server.
                state.Schema.Server.Refresh();
                state.MainForm.SaveDatabaseCache();
                state.Schema.Update(state.Schema.Server);
            }
        }

        private void TableNew(UIState state, NodeInfo nInfo)
        {
            using (FTableNew fTable = new FTableNew())
            {
                if (fTable.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // Builds an in-memory table object with the dialog's name, -1 and an empty
                    // string, and hands it to a table design window. The window is keyed by the
                    // node's database name and the new table name.
                    SqlTable newTable = state.Schema.Database.CreateNewTable(state.Schema.Database, -1, string.Empty, fTable.TableName);
                    WindowManager.GetNewTableDesignWindow(state, string.Format("{0}.{1}", nInfo.Database, fTable.TableName), state.Schema.Database, newTable);
                }
            }
        }

        private void TableDesign(UIState state, NodeInfo nInfo)
        {
            // The designer window is keyed "database.table", built from the node's names. The
            // table object is resolved through the schema database.
            WindowManager.GetNewTableDesignWindow(state, string.Format("{0}.{1}", nInfo.Database, nInfo.Name), state.Schema.Database, Global.GetSqlObjectFromName(state.Schema.Database, nInfo) as SqlTable);
        }

        private void DatabaseNew(UIState state)
        {
            using (FNewDatabase fDatabase = new FNewDatabase(state.MainForm.SqlServer))
            {
                // The dialog is shown without an owner. On OK the server's database list is
                // reloaded through ExecuteAppAction.
                if (fDatabase.ShowDialog() == DialogResult.OK)
                    ExecuteAppAction(state.Copy(MenuActionCommand.RefreshDatabaseObjects));
            }
        }

        private void DatabaseAttach(UIState state)
        {
            using (FAttachDatabase fAttach = new FAttachDatabase(state.MainForm.SqlServer))
            {
                if (fAttach.ShowDialog() == DialogResult.OK)
                    ExecuteAppAction(state.Copy(MenuActionCommand.RefreshDatabaseObjects));
            }
        }

        private void DatabaseDetach(UIState state, NodeInfo nInfo)
        {
            // The prompt names the node's database, but the database actually detached is
            // state.Schema.Database.
            SqlDatabase database = state.Schema.Database;
            if (MessageBox.Show(state.MainForm, string.Format("Are you sure you wish to detach the database [{0}]", nInfo.Database), state.MainForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The database is detached through its own connection. The cache is then saved and
                // the tree reloaded, so the detached database drops out of both.
                MsSqlDatabase.DetachDatabase(database.Connection, database.Name);
                state.MainForm.SaveDatabaseCache();
                ExecuteAppAction(state.Copy(MenuActionCommand.RefreshDatabaseObjects));
            }
        }

        private void DatabaseDrop(UIState state, NodeInfo nInfo)
        {
            SqlDatabase database = state.Schema.Database;
            if (MessageBox.Show(state.MainForm, string.Format("Are you sure you wish to drop the database [{0}]", nInfo.Database), state.MainForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The in-memory list, the cache and the tree change only when Drop reports
                // success. A false result leaves them all untouched.
                if (database.Drop())
                {
                    state.SqlServer.Databases.Remove(database);
                    state.MainForm.SaveDatabaseCache();
                    ExecuteAppAction(state.Copy(MenuActionCommand.RefreshDatabaseObjects));
                }
            }
        }

        private void ObjectDrop(UIState state, NodeInfo nInfo)
        {
            // The confirmation shows a three-part name "[server].[database].[name]" built from the
            // node. The object itself is resolved from the schema database.
            SqlObject sqlObject = Global.GetSqlObjectFromName(state.Schema.Database, nInfo);
            if (MessageBox.Show(state.MainForm, string.Format("Are you sure you wish to drop [{0}].[{1}].[{2}]", nInfo.Server, nInfo.Database, nInfo.Name), state.MainForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // On success the object is removed from the database's object collection and its
                // node from the tree. Both steps are skipped if Drop returns false.
                if (sqlObject.Drop())
                {
                    state.Schema.Database.Objects.Remove(sqlObject);
                    state.Schema.SelectedNode.Remove();
                }
            }
        }

        private void TriggerDrop(UIState state, NodeInfo nInfo)
        {
            SqlObject sqlObject = Global.GetSqlObjectFromName(state.Schema.Database, nInfo);
            if (MessageBox.Show(state.MainForm, string.Format("Are you sure you wish to drop [{0}].[{1}].[{2}]", nInfo.Server, nInfo.Database, nInfo.Name), state.MainForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Same flow as ObjectDrop, but the tree node is removed before the object is taken
                // out of the collection.
                if (sqlObject.Drop())
                {
                    state.Schema.SelectedNode.Remove();
                    state.Schema.Database.Objects.Remove(sqlObject);
                }
            }
        }

        private void ServerProcesses(UIState state, NodeInfo nInfo)
        {
            if (state.SqlServer != null)
            {
                // The processes window is keyed by the connection name, so each server gets its
                // own window.
                WindowManager.GetNewServerProcessesWindow(state, state.SqlServer.Connection.Name, state.SqlServer);
            }
        }

        private void TableRefresh(UIState state, NodeInfo nInfo)
        {
            // Only a node that resolves to a table is refreshed. Other object types are ignored
            // with no message.
            if (Global.GetSqlObjectFromName(state.Schema.Database, nInfo) is SqlTable sqlObject)
            {
                sqlObject.Refresh();
                // The table is reloaded from the server before the tree is updated with it.
                state.MainForm.UpdateSchema(sqlObject);
            }
        }

        private void TableDesignForeignKeys(UIState state, NodeInfo nInfo)
        {
            // Foreign keys and constraints are edited in modal dialogs, and the tree is not
            // updated afterwards.
            using (FForeignKeys fKeys = new FForeignKeys(Global.GetSqlObjectFromName(state.Schema.Database, nInfo) as SqlTable))
            {
                fKeys.ShowDialog(state.MainForm);
            }
        }

        private void TableDesignConstraints(UIState state, NodeInfo nInfo)
        {
            using (FConstraints fConstraint = new FConstraints(Global.GetSqlObjectFromName(state.Schema.Database, nInfo) as SqlTable))
            {
                fConstraint.ShowDialog(state.MainForm);
            }
        }

        private void TableDesignIndexes(UIState state, NodeInfo nInfo)
        {
            using (FIndexes fIndexes = new FIndexes(Global.GetSqlObjectFromName(state.Schema.Database, nInfo) as SqlTable))
            {
                if (fIndexes.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // After index changes are accepted, the table is resolved again and passed to
                    // UpdateSchema so the tree shows the new indexes.
                    state.MainForm.UpdateSchema(Global.GetSqlObjectFromName(state.Schema.Database, nInfo) as SqlTable);
                }
            }
        }

        private void ServerRename(UIState state)
        {
            // The connection of the selected (right-clicked) node is renamed.
            SqlServer server = state.SqlServer;
            using (FRenameConnection fServer = new FRenameConnection())
            {
                // The dialog is pre-filled with the server name and the current connection name.
                // Only the connection name is written back.
                fServer.ServerName = server.Connection.ServerName;
                fServer.ConnectionName = server.Connection.Name;

                if (fServer.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    server.Connection.Name = fServer.ConnectionName;
                    // The renamed server's database cache is saved before the connection list is
                    // saved and the tree redrawn.
                    state.MainForm.SaveDatabaseCache(server);
                    Global.SqlServers.Save();
                    state.Schema.RefreshView();
                }
            }
        }

        private void Options(UIState state)
        {
            using (FOptions fOptions = new FOptions())
            {
                // Settings are applied only after OK. The proxy is copied onto the current
                // server's connection, if there is one.
                if (fOptions.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    if (state.MainForm.SqlServer != null)
                    {
                        state.MainForm.SqlServer.Connection.WebProxy = Global.WebProxy;
                    }

                    foreach (ScriptWindow sw in WindowManager.ScriptWindows)
                    {
                        // Each open script window gets the editor font family and size from the
                        // application settings, so a font change takes effect at once.
                        sw.SetFont(Global.ApplicationSettings.EditorFontFamily, Global.ApplicationSettings.EditorFontSize);
                    }
                }
            }
        }

        private void FileSaveAs(UIState state)
        {
            ScriptWindow sw = null;

            // Save As always asks for a path, even if the window already has a file name.
            sw = WindowManager.ScriptWindows.GetActiveWindow();
            if (sw != null)
            {

                Crownwood.DotNetMagic.Controls.TabControl tc = sw.Parent as Crownwood.DotNetMagic.Controls.TabControl;

                using (SaveFileDialog fDialog = new SaveFileDialog())
                {
                    fDialog.Filter = "SQL Files (*.sql)|*.sql|XML Files (*.xml)|*.xml|CSV Files (*.csv)|*.csv|All Files (*.*)|*.*";
                    if (fDialog.ShowDialog(state.MainForm) == DialogResult.OK)
                    {
                        sw.FullName = fDialog.FileName;
                        sw.FileName = fDialog.FileName;
                        // The document is written as UTF-8 with Windows CRLF line endings.
                        // FileSave uses the same encoding and line endings.
                        sw.Editor.Document.SaveFile(sw.FileName, new System.Text.UTF8Encoding(), ActiproSoftware.SyntaxEditor.LineTerminator.WindowsCarriageReturnLineFeed);
                        sw.IsDirty = false;

                        // The tab title and tooltip follow the new short and full names, but only
                        // when the window sits directly in a tab control with a selected tab.
                        if (tc != null && tc.SelectedTab != null)
                        {
                            tc.SelectedTab.Title = sw.ShortName;
                            tc.SelectedTab.ToolTip = sw.FullName;
                        }
                    }
                }
            }

            // Runs even if there was no active window or the dialog was cancelled. In that case sw
            // may be null.
            state.MainForm.ScriptWindow_Update(sw, new EventArgs());
        }

        private void FileSave(UIState state)
        {
            ScriptWindow sw = WindowManager.ScriptWindows.GetActiveWindow();
            if (sw != null)
            {
                Crownwood.DotNetMagic.Controls.TabControl tc = sw.Parent as Crownwood.DotNetMagic.Controls.TabControl;

                // A window that already has a file name is saved silently in place. Only an
                // unnamed window falls through to the Save As prompt.
                if (sw.FileName != null && sw.FileName.Length > 0)
                {
                    sw.Editor.Document.SaveFile(sw.FileName, new System.Text.UTF8Encoding(), ActiproSoftware.SyntaxEditor.LineTerminator.WindowsCarriageReturnLineFeed);
                    sw.IsDirty = false;
                }
                else
                {
                    using (SaveFileDialog fDialog = new SaveFileDialog())
                    {
                        fDialog.Filter = "SQL Files (*.sql)|*.sql|XML Files (*.xml)|*.xml|CSV Files (*.csv)|*.csv|All Files (*.*)|*.*";
                        if (fDialog.ShowDialog(state.MainForm) == DialogResult.OK)
                        {
                            sw.FullName = fDialog.FileName;
                            sw.FileName = fDialog.FileName;
                            sw.Editor.Document.SaveFile(sw.FileName, new System.Text.UTF8Encoding(), ActiproSoftware.SyntaxEditor.LineTerminator.WindowsCarriageReturnLineFeed);
                            sw.IsDirty = false;

                            if (tc != null && tc.SelectedTab != null)
                            {
                                tc.SelectedTab.Title = sw.ShortName;
                                tc.SelectedTab.ToolTip = sw.FullName;
                            }
                        }
                    }
                }

            }

            state.MainForm.ScriptWindow_Update(sw, new EventArgs());
        }

        private void EditFindReplace(UIState state)
        {
            ScriptWindow sw = WindowManager.ScriptWindows.GetActiveWindow();
            if (sw != null)
            {
                ActiproSoftware.SyntaxEditor.FindReplaceOptions fOptions = new ActiproSoftware.SyntaxEditor.FindReplaceOptions();
                // The find dialog opens with the current selection as the search text. With no
                // selection the text is empty.
                fOptions.FindText = sw.Editor.SelectedView.SelectedText;
                using (FFindReplace fReplace = new FFindReplace(state.MainForm, sw.Editor, fOptions))
                {
                    fReplace.ShowDialog();
                }
            }
        }

        private void QueryDesign(UIState state)
        {
            // Opens a new query designer window and notifies the main form as for any new script
            // window.
            var designerWindow = WindowManager.CreateNewQueryWindow(state);
            state.MainForm.ScriptWindow_Update(designerWindow, new EventArgs());
        }

        private void FileOpen(UIState state)
        {
            using (OpenFileDialog fDialog = new OpenFileDialog())
            {
                fDialog.CheckFileExists = true;
                fDialog.CheckPathExists = true;
                fDialog.Multiselect = false;
                fDialog.Filter = "SQL Files (*.sql)|*.sql|Template Files (*.tpl)|*.tpl|XML Files (*.xml)|*.xml|All Files (*.*)|*.*";

                if (fDialog.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // The chosen path is handed to the main form. Existence was already checked by
                    // the dialog through CheckFileExists.
                    state.MainForm.OpenFile(fDialog.FileName);
                }
            }
        }

        private void FileConnect(UIState state)
        {
            // Starts from an empty connection dialog, unlike FileServerConnectProperties, which
            // edits an existing connection.
            using (FConnect2 fServerConnect = new FConnect2())
            {
                if (fServerConnect.ShowDialog(state.MainForm) == DialogResult.OK)
                {

                    SqlServerConnection sc = fServerConnect.GetConnection();
                    if (sc != null)
                    {
                        Global.SqlServers.AddNew(sc);
                        Global.SqlServers.Save();

                        state.MainForm.SqlServer = sc.GetServer();
                        // After the connection list is saved, the new server becomes current, its
                        // database cache is saved, and the tree, menus and toolbar are rebuilt.
                        state.MainForm.SaveDatabaseCache(state.MainForm.SqlServer);
                        state.Schema.RefreshView();
                        state.MainForm.SetupDefaultMenus();
                        state.MainForm.SetupDefaultToolBar();
                    }
                }
            }
        }

        private void FileNew(UIState state)
        {
            // A blank script window inherits the current server and database, when there are any,
            // so a new query runs where the user is working.
            ScriptWindow sw = WindowManager.CreateNewScriptWindow(state, string.Empty);
            if (sw != null)
            {
                if (state.SqlServer != null)
                {
                    sw.SetServer(state.SqlServer.Connection.Name);
                }

                if (state.Schema.Database != null)
                {
                    sw.SetDatabase(state.Schema.Database.Name);
                }
            }
        }

        #region Edit Menu

        private void EditCut(UIState state)
        {
            ScriptWindow sw = WindowManager.GetActiveScriptWindow(state);
            if (sw != null)
            {
                // Cut, paste and copy work on the editor's selected view only when the window
                // manager reports an active script window.
                sw.Editor.SelectedView.CutToClipboard();
            }
        }

        private void EditPaste(UIState state)
        {
            ScriptWindow sw = WindowManager.GetActiveScriptWindow(state);
            if (sw != null)
            {
                sw.Editor.SelectedView.PasteFromClipboard();
            }
        }

        private void EditCopy(UIState state)
        {
            ScriptWindow sw = WindowManager.GetActiveScriptWindow(state);
            if (sw != null)
            {
                sw.Editor.SelectedView.CopyToClipboard();
            }
        }

        #endregion  Edit Menu

        #region Tool Menu

        private void ImportDataSet(UIState state)
        {
            using (OpenFileDialog fDialog = new OpenFileDialog())
            {
                fDialog.CheckFileExists = true;
                fDialog.CheckPathExists = true;
                fDialog.Multiselect = false;
                fDialog.Filter = "Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";

                if (fDialog.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // The XML dataset is imported into the selected database. With no database
                    // selected, an empty database name is passed.
                    ImportDataset imp = new ImportDataset();

                    if (state.Schema.Database != null)
                    {
                        imp.ImportDatasetFromFile(fDialog.FileName, state.MainForm.SqlServer, state.Schema.Database.Name);
                    }
                    else
                    {
                        imp.ImportDatasetFromFile(fDialog.FileName, state.MainForm.SqlServer, string.Empty);
                    }
                }
            }
        }

        private void ShowSchemaWindow(UIState state)
        {
            // Dock contents are looked up by their title. This string must match the title the
            // main form gives the explorer pane.
            state.MainForm.dockManager.ShowContent(state.MainForm.dockManager.Contents["Database Explorer"]);
        }

        private void ShowTemplateWindow(UIState state)
        {
            state.MainForm.dockManager.ShowContent(state.MainForm.dockManager.Contents["Template Explorer"]);
        }

        private void ServerRemove(UIState state)
        {
            // The stored connection is found by the selected node's text. If no connection has
            // that name, neither the list nor the tree changes.
            SqlServerConnection sc = Global.SqlServers.GetByConnectionName(state.Schema.SelectedNode.Text);
            if (sc != null)
            {
                // The connection is removed and the list saved before the node is removed from the
                // tree.
                Global.SqlServers.Remove(sc);
                Global.SqlServers.Save();

                state.Schema.SelectedNode.Remove();
            }
        }

        private void ToolsNewGuid(UIState state)
        {
            using (FGuidGen fGuid = new FGuidGen())
            {
                fGuid.ShowDialog(state.MainForm);
            }
        }

        private void DatabaseDifference(UIState state)
        {
            if (state.Schema.Database != null)
            {
                // The comparison form is modeless. It is pre-filled with the selected database's
                // connection and name, or with empty strings when no database is selected.
                FDatabaseDifference fDiff = new FDatabaseDifference(state.Schema.Database.Connection.Name, state.Schema.Database.Name);
                fDiff.Show();
            }
            else
            {
                FDatabaseDifference fDiff = new FDatabaseDifference(string.Empty, string.Empty);
                fDiff.Show();
            }
        }

        private void DatabaseDataDifference(UIState state)
        {
            // The data comparison uses the node's database name and the current server.
            FCompareData fDiff = new FCompareData("Compare Data", state.NodeInfo.Database, state.SqlServer);
            fDiff.Show();
        }

        private void DatabaseImportTables(UIState state)
        {
            if (state.Schema.Database != null)
            {
                using (FImportTables fImportTables = new FImportTables(state.Schema.Database))
                {
                    fImportTables.ShowDialog(state.MainForm);
                }
            }
        }

        private void FilePrint(UIState state)
        {
            ScriptWindow sw = WindowManager.GetActiveScriptWindow(state);
            if (sw != null)
            {
                // Before printing, the page title is set to the file name and the print job name
                // to the short name. Print preview below uses the same setup.
                sw.Editor.PrintSettings.DocumentTitle = sw.FileName;
                sw.Editor.PrintSettings.PrintDocument.DocumentName = sw.ShortName;
                sw.Editor.Print(true);
            }
        }

        private void FilePrintPreview(UIState state)
        {
            ScriptWindow sw = WindowManager.GetActiveScriptWindow(state);
            if (sw != null)
            {
                sw.Editor.PrintSettings.DocumentTitle = sw.FileName;
                sw.Editor.PrintSettings.PrintDocument.DocumentName = sw.ShortName;
                sw.Editor.PrintPreview();
            }
        }

        private void FilePrintOptions(UIState state)
        {
            ScriptWindow sw = WindowManager.GetActiveScriptWindow(state);
            if (sw != null)
            {
                PageSetupDialog psd = new PageSetupDialog();
                // The page setup dialog is bound to the editor's print document, so the chosen
                // margins and paper apply to later prints and previews.
                psd.Document = sw.Editor.PrintSettings.PrintDocument;
                psd.ShowDialog(state.MainForm);
            }
        }

        /// <summary>
        /// Opens an existing file in a new script window with the current server and database
        /// context. A missing file is ignored without a message.
        /// </summary>
        public void OpenFile(UIState state, string filename)
        {
            if (System.IO.File.Exists(filename))
            {

                ScriptWindow sw = WindowManager.GetNewScriptWindow(state, filename);
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);

                if (state.SqlServer != null)
                {
                    sw.SetServer(state.SqlServer.Connection.Name);
                }

                if (state.Schema.Database != null)
                {
                    sw.SetDatabase(state.Schema.Database.Name);
                }


                sw.FileName = filename;
                // Files longer than 10485760 bytes (10 × 1024 × 1024) are switched to plain Text
                // highlighting before they are loaded.
                if (fileInfo != null && fileInfo.Length > 10485760L)
                {
                    sw.SetLanguage("Text");
                }

                sw.Editor.Document.LoadFile(filename);
                sw.IsDirty = false;
                // The template flag comes from the extension, compared in lower case. Both
                // "Query.tpl" and "Query.TPL" give ".tpl" and open as templates.
                sw.IsTemplate = (System.IO.Path.GetExtension(filename).ToLower() == ".tpl");

                state.MainForm.ScriptWindow_Update(sw, new EventArgs());
            }
        }

        /// <summary>
        /// Names shorter than 20 characters come back unchanged. Longer ones keep the first ten and
        /// last ten characters around "...". For a 25-character name, the loop prepends characters
        /// 9 down to 0 and appends characters 15 up to 24, giving 23 characters.
        /// </summary>
        public string CalculateShortFileName(string fileName)
        {
            if (fileName.Length < 20)
            {
                return fileName;
            }
            int numberOfChars = 0;
            int backToFront = fileName.Length - 1;
            string Result = "...";
            while (numberOfChars < 10)
            {
                // Each pass adds one character in front, at index 9 minus the count, and one
                // behind, at index backToFront minus 9. The second index starts at Length-10 and
                // moves one step to the right on each pass.
                Result = string.Format("{0}{1}{2}", fileName[9 - numberOfChars], Result, fileName[backToFront - 9]);
                numberOfChars += 1;
                backToFront += 1;
            }
            return Result;
        }
        #endregion Tool Menu

        /// <summary>
        /// Runs "select * from" on the node's full name for tables and views, showing the rows in a
        /// results window titled database.schema.name. For procedures it only opens an empty script
        /// window set to the schema's server and database.
        /// </summary>
        protected virtual void RunDefaultAction(UIState state, SqlDatabase database, NodeInfo nInfo)
        {
            if (database != null)
            {
                // The wait cursor is reset at the end of this method on success. On an exception
                // the finally block in ExecuteAppAction resets it.
                state.MainForm.Cursor = Cursors.WaitCursor;

                string sqlStatement = $"select * from {nInfo.FullName}";

                switch (nInfo.ObjectType)
                {
                    case SqlObjectType.Table:
                    case SqlObjectType.TemporayTable:
                    case SqlObjectType.SystemTable:
                    case SqlObjectType.View:
                    case SqlObjectType.SystemView:
                    case SqlObjectType.ViewText:
                        WindowManager.GetNewResultsWindow(state, $"{nInfo.Database}.{nInfo.Schema}.{nInfo.Name}").Execute(database, sqlStatement, nInfo.Name);
                        break;

                    case SqlObjectType.Procedure:
                    case SqlObjectType.ExtendedProcedure:
                        ScriptWindow script = WindowManager.GetNewScriptWindow(state, $"{nInfo.Database}.{nInfo.FullName}");
                        script.SetServer(state.Schema.Server.Connection.Name);
                        script.SetDatabase(state.Schema.Database.Name);
                        break;
                }

                state.MainForm.Cursor = Cursors.Default;
            }
        }

        protected virtual void RunDefaultAction2(UIState state, SqlDatabase database, NodeInfo nInfo, int top)
        {
            if (database != null)
            {
                state.MainForm.Cursor = Cursors.WaitCursor;

                // The TOP N query comes from the database as a format string, with {0} for the row
                // count and {1} for the object name. Top 100 on a table named dbo.Orders fills
                // those two places. Procedure nodes are ignored here.
                string sqlStatement = string.Format(database.GetSelectTopNQuery(), top, nInfo.FullName);

                switch (nInfo.ObjectType)
                {
                    case SqlObjectType.Table:
                    case SqlObjectType.TemporayTable:
                    case SqlObjectType.SystemTable:
                    case SqlObjectType.View:
                    case SqlObjectType.SystemView:
                    case SqlObjectType.ViewText:
                        WindowManager.GetNewResultsWindow(state, $"{nInfo.Database}.{nInfo.Schema}.{nInfo.Name}").Execute(database, sqlStatement, nInfo.Name);
                        break;
                }

                state.MainForm.Cursor = Cursors.Default;
            }
        }

        protected virtual void RunDefaultAction3(UIState state, SqlDatabase database, NodeInfo nInfo, int top)
        {
            if (database != null)
            {
                state.MainForm.Cursor = Cursors.WaitCursor;

                // The percentage query text is fixed here rather than taken from the database. A
                // value of 25 on dbo.Orders gives "select top 25 percent * from dbo.Orders".
                string sqlStatement = $"select top {top} percent * from {nInfo.FullName}";

                switch (nInfo.ObjectType)
                {
                    case SqlObjectType.Table:
                    case SqlObjectType.TemporayTable:
                    case SqlObjectType.SystemTable:
                    case SqlObjectType.View:
                    case SqlObjectType.SystemView:
                    case SqlObjectType.ViewText:
                        WindowManager.GetNewResultsWindow(state, $"{nInfo.Database}.{nInfo.Schema}.{nInfo.Name}").Execute(database, sqlStatement, nInfo.Name);
                        break;
                }

                state.MainForm.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Opens the object's ALTER script in a window keyed "database.object". The server and
        /// database are set from the object's own database, not from the tree. The window is marked
        /// clean because the text is generated, not edited. A null object does nothing.
        /// </summary>
        private void ScriptAlterSqlObject(UIState state, SqlObject sqlObject)
        {
            if (sqlObject != null)
            {
                ScriptWindow script = WindowManager.GetNewScriptWindow(state, $"{sqlObject.Database.Name}.{sqlObject.Name}");
                script.SetServer(sqlObject.Database.Connection.Name);
                script.SetDatabase(sqlObject.Database.Name);
                script.Editor.Text = sqlObject.ScriptAlter();
                script.IsDirty = false;
            }
        }

        /// <summary>
        /// Same as ScriptAlterSqlObject, but fills the window with the object's CREATE script from
        /// Script().
        /// </summary>
        private void ScriptSqlObject(UIState state, SqlObject sqlObject)
        {
            if (sqlObject != null)
            {
                ScriptWindow script = WindowManager.GetNewScriptWindow(state, $"{sqlObject.Database.Name}.{sqlObject.Name}");
                script.SetServer(sqlObject.Database.Connection.Name);
                script.SetDatabase(sqlObject.Database.Name);
                script.Editor.Text = sqlObject.Script();
                script.IsDirty = false;
            }
        }

        private void DatabaseScript(UIState state)
        {
            if (state.Schema.Database != null)
            {
                SqlDatabase database = state.Schema.Database;
                FExportProgress fProgress = null;
                // The progress form is passed to the worker as an IProgressUpdate, so the worker
                // can report titles and counts while the form is shown.
                fProgress = new FExportProgress("Scripting");

                ThreadDatabaseScriptDelegate del = new ThreadDatabaseScriptDelegate(ThreadDatabaseScript);
                // The script is built on a thread-pool thread started through the delegate. The UI
                // thread then blocks in the modal progress dialog until it closes.
                IAsyncResult async = del.BeginInvoke(database, fProgress, null, null);

                fProgress.ShowDialog(state.MainForm);

                // EndInvoke waits for the worker and returns its script. If the worker threw,
                // EndInvoke rethrows that exception here, and ExecuteAppAction shows it.
                string script = del.EndInvoke(async);
                ScriptWindow s = WindowManager.CreateNewScriptWindow(state);

                s.SetServer(database.Connection.Name);
                s.SetDatabase(database.Name);
                s.Editor.Text = script;
                s.IsDirty = false;
            }
        }

        /// <summary>
        /// Signature used to run ThreadDatabaseScript asynchronously through BeginInvoke and
        /// EndInvoke.
        /// </summary>
        private delegate string ThreadDatabaseScriptDelegate(SqlDatabase database, IProgressUpdate fProgress);

        /// <summary>
        /// Builds a script of the whole database. It starts with USE [name] and GO, then the user
        /// types, then one change script per entry in the difference list, in the order the
        /// comparison gives. Progress is reported on every entry.
        /// </summary>
        private string ThreadDatabaseScript(SqlDatabase database, IProgressUpdate fProgress)
        {
            try
            {
                fProgress.SetTitle("Calculating Object Dependencies");
                DatabaseDifference diff = new DatabaseDifference();
                // The database is compared against null. DifferencesOrdered then holds the objects
                // of this database, each with a change script.
                diff.Compare(database, null);

                System.Text.StringBuilder Result = new System.Text.StringBuilder();
                Result.AppendFormat("USE [{0}]\r\n", database.Name);
                Result.Append("GO\r\n");

                fProgress.SetTitle("Scripting Objects");

                //First the types
                foreach (SqlType t in database.UserTypes)
                {
                    Result.Append(t.ScriptCreate());
                }

                // Progress runs from 0 to the number of ordered differences. With 40 entries the
                // calls report 1, 2 and so on up to 40.
                int max = diff.DifferencesOrdered.Count;
                int i = 0;

                foreach (DatabaseDifference.DatabaseDifferenceObject c in diff.DifferencesOrdered)
                {
                    i++;
                    Result.Append(c.GetChangeScript());
                    fProgress.Progress(0, max, i);
                }

                return Result.ToString();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Completed is called on success and on failure alike, so the progress dialog that
                // DatabaseScript is waiting on is always told the work has ended.
                if (fProgress != null)
                {
                    fProgress.Completed();
                }
            }
        }

        private void ViewServerLog(UIState state)
        {
            // The log needs the server's master database. That database supplies the window's
            // server and database context, and without it nothing opens.
            var sqlObject = state.SqlServer.Databases["master"];
            if (sqlObject != null)
            {
                foreach (SqlLog l in state.SqlServer.Logs)
                {
                    // The log whose Id equals the selected node's ObjectId is loaded into a new
                    // text window with the log's name as its title. The first match ends the
                    // search.
                    if (l.Id == state.NodeInfo.ObjectId)
                    {
                        var sw = WindowManager.CreateNewScriptWindow(state);
                        sw.Title = l.Name;
                        sw.SetServer(sqlObject.Connection.Name);
                        sw.SetDatabase(sqlObject.Name);
                        sw.Editor.Text = l.GetLogFile();
                        sw.SetLanguage("Text");
                        // Marked clean so that closing a read-only log view does not prompt to
                        // save.
                        sw.IsDirty = false;
                        return;
                    }

                }
            }
        }

        private void RefreshServerLog(UIState state)
        {
            // Setting the list to null drops the cached logs. The schema update for the node then
            // shows whatever the server's Logs yields next.
            state.SqlServer.Logs = null;
            state.MainForm.UpdateSchema(state.NodeInfo);
        }
    }
}
