/*
 * Describes a kind of registry folder and owns its item and connection-parameter lists.
 * RegistryFolder and RegistryViewContainer add items through FolderItems, so this instance is
 * where items from all of them end up.
 */
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public class RegistryFolderType
    {
        private string _parameterName;
        private string _dataType;
        private bool _preview;
        private RegistryImageEnum _image;
        /// <summary>
        /// Both lists are created with the object and never replaced, so they are never null; the
        /// getters return the live lists, letting callers add or remove entries directly.
        /// </summary>
        private readonly IList<RegistryFolderItem> _folderItems = new List<RegistryFolderItem>();
        private readonly IList<RegistryFolderConnectionParameter> _connectionParameters = new List<RegistryFolderConnectionParameter>();

        public RegistryFolderType()
        {
        }

        public string ParameterName
        {
            get => _parameterName;
            set => _parameterName = value;
        }

        public string DataType
        {
            get => _dataType;
            set => _dataType = value;
        }

        public bool Preview
        {
            get => _preview;
            set => _preview = value;
        }

        public RegistryImageEnum Image
        {
            get => _image;
            set => _image = value;
        }

        public IList<RegistryFolderItem> FolderItems => _folderItems;

        public IList<RegistryFolderConnectionParameter> ConnectionParameters => _connectionParameters;

        public void AddFolderItem(string id, string displayName)
        {
            FolderItems.Add(new RegistryFolderItem { Id = id, DisplayName = displayName });
        }

        /// <summary>
        /// Each name becomes both Id and DisplayName; order is kept and duplicates are appended, so
        /// names a, b, a give three items.
        /// </summary>
        public void AddFolderItems(IEnumerable<string> names)
        {
            foreach (var name in names)
            {
                FolderItems.Add(new RegistryFolderItem { Id = name, DisplayName = name });
            }
        }

        public void AddConnectionParameter(string name, string value)
        {
            ConnectionParameters.Add(new RegistryFolderConnectionParameter { Name = name, Value = value });
        }
    }
}
