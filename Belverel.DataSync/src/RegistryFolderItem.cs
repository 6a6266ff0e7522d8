/*
 * One entry in a folder type's item list, with an Id and a separate DisplayName; the name-list Add
 * methods set both to the same string.
 */
namespace Belverel.DataSync
{
    public class RegistryFolderItem
    {
        private string _id;
        private string _displayName;

        public RegistryFolderItem()
        {
        }

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        public string DisplayName
        {
            get => _displayName;
            set => _displayName = value;
        }
    }
}
