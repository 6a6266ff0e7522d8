/*
 * Opens a task or connection file chosen by the user, after first offering to save unsaved work.
 * Execute runs the save action when the context is dirty, shows a file dialog and passes the
 * chosen path to OpenRegistryFile. OpenRegistryFile routes by lower-cased extension: .dstask files
 * go to ImportedFileHandler and .syncconfig files to DataSyncConfigOpen. Only those two extensions
 * clear the dirty flag and are handed to RecentManager; others return Cancel.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Belverel.DataSync;
using Belverel.DataSync.Compiler;
using Belverel.DataSync.Studio.Actions;

internal sealed class OpenRegistryFileCommand : ActionBase
{
    public OpenRegistryFileCommand()
    {

    }
    
    public override ActionResult2 Execute(IUIContext context)
	{
        if (context.IsDirty())
        {
            // Any result other than OK from the save action, such as a cancelled save, aborts the
            // open.
            if (ProviderFactory.Create("Action.SaveTask").Execute(context) != ActionResult2.OK)
            {
                return ActionResult2.Cancel;
            }
        }

        using (var openFileDialog1 = new OpenFileDialog())
        {
			openFileDialog1.Filter = "DataSync Sync Task|*.SyncTask;*.syncconfig;*.dstask";
			openFileDialog1.CheckFileExists = true;
			openFileDialog1.CheckPathExists = true;
			openFileDialog1.Title = "Open SyncTask...";

			if (openFileDialog1.ShowDialog(context.MainForm) == DialogResult.OK)
			{
				this.OpenRegistryFile(context, openFileDialog1.FileName);
				var ext = Path.GetExtension(openFileDialog1.FileName).ToLowerInvariant();
				// A .SyncTask file lowers to ".synctask", matches no case when opened, and returns
				// Cancel with the dirty flag untouched.
				if (ext != ".dstask" && ext != ".syncconfig")
				{
					return ActionResult2.Cancel;
				}
				context.Dirty(false);
				context.RecentManager.y(openFileDialog1.FileName);
				return ActionResult2.OK;
			}
        }

		return ActionResult2.Cancel;
	}

	public void OpenRegistryFile(IUIContext context, string file)
	{
		// The main form is shown even when the file is missing and nothing else happens.
		context.MainForm.Visible = true;

        if (File.Exists(file))
		{
            switch(Path.GetExtension(file).ToLowerInvariant())
            {
                case ".dstask":
                    // The cast throws InvalidCastException if the main form does not implement
                    // IProjectEventListener.
                    var dlg = new ImportedFileHandler((IProjectEventListener)context.MainForm, context.MainForm);
                    dlg.q(file);
                    break;
                case ".syncconfig":
                    DataSyncConfigOpen(context, file);
                    break;
            }
		}
	}

	void DataSyncConfigOpen(IUIContext context, String file)
	{
        var registry = new Belverel.DataSync.ConnectionRegistry.ConnectionRegistryFileSystemProvider();
        var registryFolder = registry.RegistryPath;
        var file2 = Path.GetDirectoryName(file);

        // A file already in the registry folder is left in place; the folder comparison ignores
        // case.
        if (!registryFolder.Equals(file2, StringComparison.OrdinalIgnoreCase))
        {
            // The item's Key names the copy: the file is stored as Key.syncconfig in the registry
            // folder, overwriting any existing file of that name.
            var registryItem = registry.GetConnectionRegistryItem(file);

            if (registryItem == null)
            {
                return;
            }

            //Copy the file
            File.Copy(file, Path.Combine(registryFolder, string.Format("{0}.syncconfig", registryItem.Key)), true);

            // The confirmation appears only in interactive sessions.
            if (DataSyncSession.IsInteractive)
            {
                MessageBox.Show(context.MainForm, string.Format(Resources2.SaveLabel(), registryItem.Key), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
