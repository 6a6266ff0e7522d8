/*
 * Opens a file chosen in a dialog or passed to OpenFile. A .dsprj file is loaded through
 * ProjectLoader. A .dsconn file is imported as a connection by copying it into the connection
 * registry folder. A file with any other extension, or one that does not exist, is ignored without
 * an error.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Studio.Interfaces;
using Belverel.DataSync.Studio.Properties;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFileOpen : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Unsaved changes go through the File.Close prompt first; cancelling it stops the open
            // before the file dialog appears.
            if (state.IsDirty() && ActionFactory.GetAction("File.Close").ExecuteAppAction(state) != UIActionResult.Success)
            {
                return UIActionResult.Failure;
            }

            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Data Sync Project Files (*.dsprj)|*.dsprj|All Files (*.*)|*.*";
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.Title = "Open Project";

                if (openFileDialog.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // The project is marked clean and added to the recent list after OpenFile
                    // returns, whatever kind of file was opened.
                    this.OpenFile(state, openFileDialog.FileName);
                    state.Dirty(false);
                    state.RecentManager.AddProjectFile(openFileDialog.FileName);
                    return UIActionResult.Success;
                }
            }

            return UIActionResult.Failure;
        }

        public void OpenFile(IUIContext state, string fileName)
        {
            state.MainForm.Visible = true;
            
            if (File.Exists(fileName))
            {
                // Lower-casing makes the extension check case-insensitive, so Sales.DSPRJ loads
                // like sales.dsprj.
                string extension = Path.GetExtension(fileName).ToLowerInvariant();

                if (!(extension == ".dsprj"))
                {
                    if (!(extension == ".dsconn"))
                    {
                        return;
                    }
                }
                else
                {
                    (new ProjectLoader((IProjectLoading)state.MainForm, state.MainForm)).Load(fileName);
                    return;
                }

                ConnectionRegistryFileSystemProvider fileSystemProvider = new ConnectionRegistryFileSystemProvider();
                string registryPath = fileSystemProvider.RegistryPath;
                string directoryName = Path.GetDirectoryName(fileName);

                // A connection file already inside the registry folder is not copied onto itself.
                // The folder comparison ignores case.
                if (!registryPath.Equals(directoryName, StringComparison.OrdinalIgnoreCase))
                {
                    ConnectionRegistryItem connectionRegistryItem = fileSystemProvider.GetConnectionRegistryItem(fileName);
                    if (connectionRegistryItem != null)
                    {
                        // The copy is named by the connection's key rather than the source file
                        // name, and it overwrites any registry entry with that key; e.g. key Crm
                        // becomes Crm.xml.
                        File.Copy(fileName, Path.Combine(registryPath, $"{connectionRegistryItem.Key}.xml"), true);
                        
                        // The confirmation is shown only in interactive sessions, so unattended
                        // runs import silently.
                        if (DataSyncSession.IsInteractive)
                        {
                            MessageBox.Show(state.MainForm, string.Format(Resources.ImportConnectionMessage, connectionRegistryItem.Key), Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                }
            }
        }
    }
}
