/*
 * Holds one connection parameter as a name/value string pair;
 * RegistryFolderType.AddConnectionParameter builds these and keeps them in its
 * ConnectionParameters list.
 */
namespace Belverel.DataSync
{
    public class RegistryFolderConnectionParameter
    {
        private string _name;
        private string _value;

        public RegistryFolderConnectionParameter()
        {
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Value
        {
            get => _value;
            set => _value = value;
        }
    }
}
