namespace Belverel.BDC.Common
{
    /// <summary>
    /// One column of an entity: the source name, the name shown, its CLR type name and the key and
    /// title flags. The grids bind to these properties by name.
    /// </summary>
    public class EntityColumn
    {
        private string _originalName;
        private string _displayName;
        private string _systemTypeName;
        private bool _isKey;
        private bool _isTitle;

        public string OriginalName
        {
            get { return _originalName; }
            set { _originalName = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string SystemTypeName
        {
            get { return _systemTypeName; }
            set { _systemTypeName = value; }
        }

        public bool IsKey
        {
            get { return _isKey; }
            set { _isKey = value; }
        }

        public bool IsTitle
        {
            get { return _isTitle; }
            set { _isTitle = value; }
        }

        public EntityColumn()
        {
        }

        /// <summary>
        /// The display name starts out as the original name.
        /// </summary>
        public EntityColumn(string name, string typeName, bool isKey)
        {
            OriginalName = name;
            DisplayName = name;
            SystemTypeName = typeName;
            IsKey = isKey;
        }
    }
}
