using System;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Controls;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Builds the main menu and the tree context menus. Every item carries its MenuActionCommand
    /// in Tag; a click raises MenuClick with the command and the item's name, or its text when it has
    /// no name.
    /// </summary>
    public class UIMenuBar
    {
        public delegate void MenuClickHandler(MenuActionCommand command, string text);
        public event MenuClickHandler MenuClick;

        public ToolStripMenuItem CreateMenuCommand(string text, int imageIndex, MenuActionCommand command)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Tag = command;
            if (imageIndex >= 0 && imageIndex < Global.DefaultImageList.Images.Count)
                item.Image = Global.DefaultImageList.Images[imageIndex];
            item.Click += new EventHandler(item_Click);
            return item;
        }

        private ToolStripMenuItem CreateMenuCommand(string text, MenuActionCommand command, Keys shortcut)
        {
            ToolStripMenuItem item = CreateMenuCommand(text, -1, command);
            if (shortcut != Keys.None)
                item.ShortcutKeys = shortcut;
            return item;
        }

        private void item_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null && item.Tag is MenuActionCommand && MenuClick != null)
                MenuClick((MenuActionCommand)item.Tag, string.IsNullOrEmpty(item.Name) ? item.Text : item.Name);
        }

        private static bool Supports(SqlServer server, SqlServer.ClientSupports feature)
        {
            return server != null && server.Supports(feature);
        }

        private ToolStripMenuItem Add(ToolStripMenuItem parent, string text, MenuActionCommand command)
        {
            return Add(parent, text, command, Keys.None);
        }

        private ToolStripMenuItem Add(ToolStripMenuItem parent, string text, MenuActionCommand command, Keys shortcut)
        {
            ToolStripMenuItem item = CreateMenuCommand(text, command, shortcut);
            parent.DropDownItems.Add(item);
            return item;
        }

        /// <summary>
        /// Rebuilds the main menu; server-specific items show only when the server supports them.
        /// </summary>
        public void SetupDefaultMenuBar(MenuStrip menu, SqlServer server)
        {
            menu.Items.Clear();

            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            Add(file, "&New Query", MenuActionCommand.QueryNewWindow, Keys.Control | Keys.N);
            Add(file, "&Open...", MenuActionCommand.FileOpen, Keys.Control | Keys.O);
            Add(file, "&Save", MenuActionCommand.FileSave, Keys.Control | Keys.S);
            Add(file, "Save &As...", MenuActionCommand.FileSaveAs);
            file.DropDownItems.Add(new ToolStripSeparator());
            Add(file, "&Connect to Server...", MenuActionCommand.FileNewServer);
            Add(file, "Connection &Properties...", MenuActionCommand.FileServerConnectProperties);
            Add(file, "&Rename Connection...", MenuActionCommand.ServerRename);
            Add(file, "Re&move Connection", MenuActionCommand.ServerRemove);
            Add(file, "Re&fresh", MenuActionCommand.FileServerRefresh, Keys.F5 | Keys.Control);
            file.DropDownItems.Add(new ToolStripSeparator());
            Add(file, "Print Op&tions...", MenuActionCommand.FilePrintOptions);
            Add(file, "Print Pre&view", MenuActionCommand.FilePrintPreview);
            Add(file, "&Print...", MenuActionCommand.FilePrint, Keys.Control | Keys.P);
            file.DropDownItems.Add(new ToolStripSeparator());
            Add(file, "E&xit", MenuActionCommand.FileExit);
            menu.Items.Add(file);

            ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
            Add(edit, "Cu&t", MenuActionCommand.EditCut);
            Add(edit, "&Copy", MenuActionCommand.EditCopy);
            Add(edit, "&Paste", MenuActionCommand.EditPaste);
            edit.DropDownItems.Add(new ToolStripSeparator());
            Add(edit, "&Find and Replace...", MenuActionCommand.EditFindReplace, Keys.Control | Keys.F);
            menu.Items.Add(edit);

            ToolStripMenuItem query = new ToolStripMenuItem("&Query");
            Add(query, "&Execute", MenuActionCommand.QueryExecute);
            Add(query, "&Clear Results", MenuActionCommand.OperationClear);
            Add(query, "&Design Query", MenuActionCommand.QueryDesign);
            menu.Items.Add(query);

            ToolStripMenuItem database = new ToolStripMenuItem("&Database");
            if (Supports(server, SqlServer.ClientSupports.DatabaseNew) || Supports(server, SqlServer.ClientSupports.CreateDatabase))
                Add(database, "&New Database...", MenuActionCommand.DatabaseNew);
            if (Supports(server, SqlServer.ClientSupports.DatabaseAttach) || Supports(server, SqlServer.ClientSupports.AttachDatabase))
                Add(database, "&Attach Database...", MenuActionCommand.DatabaseAttach);
            if (Supports(server, SqlServer.ClientSupports.DatabaseBackup) || Supports(server, SqlServer.ClientSupports.BackupDatabase))
                Add(database, "&Backup Database...", MenuActionCommand.DatabaseBackup);
            if (Supports(server, SqlServer.ClientSupports.DatabaseRestore) || Supports(server, SqlServer.ClientSupports.RestoreDatabase))
                Add(database, "&Restore Database...", MenuActionCommand.DatabaseRestore);
            Add(database, "&Script Database", MenuActionCommand.DatabaseScript);
            Add(database, "Compare &Schemas...", MenuActionCommand.DatabaseDifference);
            Add(database, "Compare &Data...", MenuActionCommand.DatabaseDataDifference);
            if (Supports(server, SqlServer.ClientSupports.DatabaseImportTables))
                Add(database, "&Import Tables...", MenuActionCommand.DatabaseImportTables);
            Add(database, "Import &XML DataSet...", MenuActionCommand.ImportDataSet);
            if (Supports(server, SqlServer.ClientSupports.Logins))
                Add(database, "&Logins...", MenuActionCommand.ServerLogins);
            if (Supports(server, SqlServer.ClientSupports.DatabaseUsers))
                Add(database, "&Users...", MenuActionCommand.DatabaseUsers);
            if (Supports(server, SqlServer.ClientSupports.DatabaseRoles))
                Add(database, "R&oles...", MenuActionCommand.DatabaseRoles);
            if (Supports(server, SqlServer.ClientSupports.ServerProcesses))
                Add(database, "Server &Processes", MenuActionCommand.ServerProcesses);
            Add(database, "Re&fresh", MenuActionCommand.DatabaseRefresh);
            menu.Items.Add(database);

            ToolStripMenuItem templates = new ToolStripMenuItem("&Templates");
            Add(templates, "&New Template...", MenuActionCommand.TemplateNewTemplate);
            Add(templates, "New &Folder...", MenuActionCommand.TemplateNewFolder);
            Add(templates, "&Edit Template", MenuActionCommand.QueryEditTemplate);
            Add(templates, "&Delete Template", MenuActionCommand.TemplateDelete);
            menu.Items.Add(templates);

            ToolStripMenuItem tools = new ToolStripMenuItem("T&ools");
            Add(tools, "New &GUID", MenuActionCommand.ToolsNewGuid);
            Add(tools, "&Options...", MenuActionCommand.OperationOptions);
            menu.Items.Add(tools);

            ToolStripMenuItem view = new ToolStripMenuItem("&View");
            Add(view, "&Database Explorer", MenuActionCommand.ViewSchemaWindow);
            Add(view, "&Template Explorer", MenuActionCommand.ViewTemplateWindow);
            menu.Items.Add(view);

            ToolStripMenuItem windows = new ToolStripMenuItem("&Windows");
            menu.Items.Add(windows);

            ToolStripMenuItem help = new ToolStripMenuItem("&Help");
            Add(help, "&Contents", MenuActionCommand.HelpFile, Keys.F1);
            Add(help, "&Reference", MenuActionCommand.HelpReference);
            Add(help, "&Online Help", MenuActionCommand.HelpOnline);
            Add(help, "&Web Site", MenuActionCommand.OperationWebsite);
            Add(help, "&Buy Online", MenuActionCommand.HelpBuyOnline);
            help.DropDownItems.Add(new ToolStripSeparator());
            Add(help, "&About...", MenuActionCommand.FileAbout);
            menu.Items.Add(help);
        }

        /// <summary>The top-level menu with the given text, or null.</summary>
        public ToolStripMenuItem FindMenu(MenuStrip menu, string text)
        {
            foreach (ToolStripItem item in menu.Items)
            {
                if (item is ToolStripMenuItem && item.Text == text)
                    return (ToolStripMenuItem)item;
            }
            return null;
        }

        /// <summary>The first menu item, at any depth, that runs the command, or null.</summary>
        public ToolStripMenuItem FindMenu(ToolStripItemCollection items, MenuActionCommand command)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem == null)
                    continue;
                if (menuItem.Tag is MenuActionCommand && (MenuActionCommand)menuItem.Tag == command)
                    return menuItem;
                ToolStripMenuItem inner = FindMenu(menuItem.DropDownItems, command);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        private void AddContext(ContextMenuStrip menu, string text, MenuActionCommand command)
        {
            menu.Items.Add(CreateMenuCommand(text, -1, command));
        }

        /// <summary>
        /// Fills the schema tree's context menu with the commands for the kind of node.
        /// </summary>
        public void PopulateContextMenu(ContextMenuStrip menu, NodeInfo info, SqlServer server)
        {
            switch (info.ObjectType)
            {
                case SqlObject.SqlObjectType.Server:
                    AddContext(menu, "New Query", MenuActionCommand.QueryNewWindow);
                    AddContext(menu, "Refresh", MenuActionCommand.FileServerRefresh);
                    AddContext(menu, "Properties...", MenuActionCommand.FileServerConnectProperties);
                    AddContext(menu, "Rename...", MenuActionCommand.ServerRename);
                    AddContext(menu, "Remove", MenuActionCommand.ServerRemove);
                    if (Supports(server, SqlServer.ClientSupports.ServerProcesses))
                        AddContext(menu, "Server Processes", MenuActionCommand.ServerProcesses);
                    break;
                case SqlObject.SqlObjectType.Database:
                    AddContext(menu, "New Query", MenuActionCommand.QueryNewWindow);
                    AddContext(menu, "New Table...", MenuActionCommand.TableNew);
                    AddContext(menu, "Script Database", MenuActionCommand.DatabaseScript);
                    AddContext(menu, "Compare Schemas...", MenuActionCommand.DatabaseDifference);
                    AddContext(menu, "Compare Data...", MenuActionCommand.DatabaseDataDifference);
                    AddContext(menu, "Import XML DataSet...", MenuActionCommand.ImportDataSet);
                    AddContext(menu, "Refresh", MenuActionCommand.DatabaseRefresh);
                    AddContext(menu, "Drop", MenuActionCommand.DatabaseDrop);
                    break;
                case SqlObject.SqlObjectType.Table:
                case SqlObject.SqlObjectType.SystemTable:
                    AddContext(menu, "Open Table", MenuActionCommand.TableExecuteRows);
                    AddContext(menu, "Open Top 10", MenuActionCommand.TableExecuteRowsTop10);
                    AddContext(menu, "Open Top 100", MenuActionCommand.TableExecuteRowsTop100);
                    AddContext(menu, "Open Top 1000", MenuActionCommand.TableExecuteRowsTop1000);
                    AddContext(menu, "Design", MenuActionCommand.TableDesign);
                    AddContext(menu, "Indexes...", MenuActionCommand.TableDesignIndexes);
                    AddContext(menu, "Script", MenuActionCommand.TableScript);
                    AddContext(menu, "Refresh", MenuActionCommand.RefreshTableObject);
                    AddContext(menu, "Drop", MenuActionCommand.TableDrop);
                    break;
                case SqlObject.SqlObjectType.View:
                case SqlObject.SqlObjectType.SystemView:
                    AddContext(menu, "Open View", MenuActionCommand.ViewExecuteRows);
                    AddContext(menu, "Design", MenuActionCommand.ViewDesign);
                    AddContext(menu, "Script", MenuActionCommand.ViewScript);
                    AddContext(menu, "Drop", MenuActionCommand.ViewDrop);
                    break;
                case SqlObject.SqlObjectType.Procedure:
                    AddContext(menu, "Design", MenuActionCommand.ProcedureDesign);
                    AddContext(menu, "Script", MenuActionCommand.ProcedureScript);
                    AddContext(menu, "Drop", MenuActionCommand.ProcedureDrop);
                    break;
                case SqlObject.SqlObjectType.ScalarFunction:
                case SqlObject.SqlObjectType.TableFunction:
                case SqlObject.SqlObjectType.InlineTableFunction:
                    AddContext(menu, "Design", MenuActionCommand.FunctionDesign);
                    AddContext(menu, "Drop", MenuActionCommand.FunctionDrop);
                    break;
                case SqlObject.SqlObjectType.Undefined:
                    // A database's object folders offer the drop of several objects of their kind.
                    switch (info.Title)
                    {
                        case "Tables": AddContext(menu, "Drop Tables...", MenuActionCommand.TableDrops); break;
                        case "Views": AddContext(menu, "Drop Views...", MenuActionCommand.ViewDrops); break;
                        case "Stored Procedures": AddContext(menu, "Drop Procedures...", MenuActionCommand.ProcedureDrops); break;
                        case "Functions": AddContext(menu, "Drop Functions...", MenuActionCommand.FunctionDrops); break;
                    }
                    break;
                case SqlObject.SqlObjectType.Trigger:
                    AddContext(menu, "Design", MenuActionCommand.TriggerDesign);
                    AddContext(menu, "Script", MenuActionCommand.TriggerScript);
                    AddContext(menu, "Drop", MenuActionCommand.TriggerDrop);
                    break;
            }
        }

        /// <summary>
        /// Fills the template tree's context menu with the commands for the kind of node.
        /// </summary>
        public void PopulateTemplateContextMenu(ContextMenuStrip menu, TemplateNodeInfo info)
        {
            switch (info.ObjectType)
            {
                case TemplateNodeType.Template:
                    // Run names the template by its title, which the Templates command looks up.
                    ToolStripMenuItem run = CreateMenuCommand("Run", -1, MenuActionCommand.Templates);
                    run.Name = info.Title;
                    menu.Items.Add(run);
                    AddContext(menu, "Edit", MenuActionCommand.QueryEditTemplate);
                    AddContext(menu, "Delete", MenuActionCommand.TemplateDelete);
                    break;
                case TemplateNodeType.Language:
                    AddContext(menu, "New Template...", MenuActionCommand.TemplateNew);
                    break;
            }
        }
    }
}
