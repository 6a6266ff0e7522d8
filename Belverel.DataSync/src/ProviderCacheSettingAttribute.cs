using System;

namespace Belverel.DataSync
{
    /// <summary>
    /// Used to load and Save provider properties from the project cache, Properties are mapped on to the Key
    /// stored in the project cache.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ProviderCacheSettingAttribute : Attribute
    {
        /// <summary>
        /// Null or empty until set by the attribute usage; the code shown does not check it.
        /// </summary>
        private string _name;

        /// <summary>
        /// Key used to store setting in the cache store.
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }
    }
}
