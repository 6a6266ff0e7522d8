/*
 * Describes one folder in a registry view and adds items to the folder type it points at. Items
 * are not kept on the folder itself: both Add methods write into FolderObjectType.FolderItems, so
 * folders that share one RegistryFolderType instance also share its item list.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public class RegistryFolder
    {
        private string _folderName;
        private RegistryImageEnum _image;
        private bool _completed;
        private RegistryFolderType _folderObjectType;

        public RegistryFolder()
        {
        }

        public string FolderName
        {
            get => _folderName;
            set => _folderName = value;
        }

        public RegistryImageEnum Image
        {
            get => _image;
            set => _image = value;
        }

        public bool Completed
        {
            get => _completed;
            set => _completed = value;
        }

        public RegistryFolderType FolderObjectType
        {
            get => _folderObjectType;
            set => _folderObjectType = value;
        }

        /// <summary>
        /// Throws ArgumentNullException when FolderObjectType has not been set, before anything is
        /// added.
        /// </summary>
        public void AddFolderItem(string id, string displayName)
        {
            if (FolderObjectType == null)
                throw new ArgumentNullException("FolderObjectType");

            FolderObjectType.FolderItems.Add(new RegistryFolderItem { Id = id, DisplayName = displayName });
        }

        /// <summary>
        /// Uses each name as both Id and DisplayName; duplicates are not checked, so a repeated
        /// name adds a second item.
        /// </summary>
        public void AddFolderItems(IEnumerable<String> names)
        {
            if (FolderObjectType == null)
                throw new ArgumentNullException("FolderObjectType");

            foreach (var name in names)
            {
                FolderObjectType.FolderItems.Add(new RegistryFolderItem { Id = name, DisplayName = name });
            }
        }
    }
}
