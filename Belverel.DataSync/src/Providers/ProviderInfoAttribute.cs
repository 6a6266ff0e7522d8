using System;

namespace Belverel.DataSync.Providers
{
    /// <summary>
    /// ProviderInfoAttribute is used to tag a Provider Assembly Class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProviderInfoAttribute : Attribute
    {
        /// <summary>
        /// Name, description and group are null unless set in the attribute usage.
        /// </summary>
        private string _name;
        private string _description;
        private string _group;
        /// <summary>
        /// Defaults to zero, so providers that never set a sort key share the same position.
        /// </summary>
        private int _sortKey;
        /// <summary>
        /// Defaults to false; a provider is deprecated only if it sets this explicitly.
        /// </summary>
        private bool _deprecated;

        /// <summary>
        /// Name of the Provider
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Description of the Provider
        /// </summary>
        public string Description
        {
            get => _description;
            set => _description = value;
        }

        /// <summary>
        /// Used to group providers.
        /// </summary>
        public string Group
        {
            get => _group;
            set => _group = value;
        }

        /// <summary>
        /// Sort Key, used to sort providers.
        /// </summary>
        public int SortKey
        {
            get => _sortKey;
            set => _sortKey = value;
        }

        /// <summary>
        /// Deprecated, used to tag a Provider as no longer used.
        /// </summary>
        public bool Deprecated
        {
            get => _deprecated;
            set => _deprecated = value;
        }
    }
}
