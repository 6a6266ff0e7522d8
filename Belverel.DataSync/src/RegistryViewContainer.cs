/*
 * Groups a set of folders with one folder type for a registry view. The constructor copies the
 * given folders into its own list but does not assign its folder type to them, so each folder's
 * FolderObjectType stays whatever it already was.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public class RegistryViewContainer
    {
        private readonly IList<RegistryFolder> _folders = new List<RegistryFolder>();
        private RegistryFolderType _folderObjectType;

        public RegistryViewContainer(RegistryFolderType folderObjectType, params RegistryFolder[] folders)
        {
            FolderObjectType = folderObjectType;

            // Passing null explicitly for folders leaves the list empty; calling with no folders
            // gives an empty array and the same result.
            if (folders != null)
            {
                foreach (var folder in folders)
                {
                    Folders.Add(folder);
                }
            }
        }

        public IList<RegistryFolder> Folders => _folders;

        public RegistryFolderType FolderObjectType
        {
            get => _folderObjectType;
            set => _folderObjectType = value;
        }

        public void AddFolderItem(string id, string displayName)
        {
            if (FolderObjectType == null)
                throw new ArgumentNullException("FolderObjectType");

            FolderObjectType.FolderItems.Add(new RegistryFolderItem { Id = id, DisplayName = displayName });
        }
    }
}
