using System;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Static
{
    /// <summary>
    /// Collection editor for the static columns, listing each by name.
    /// </summary>
    public class StaticColumnPropertyEditor : CollectionEditor2
    {
        public StaticColumnPropertyEditor(Type type) : base(type) { }

        protected override object CreateInstance(Type itemType)
        {
            return new StaticColumnProperty { Name = string.Empty, DataType = typeof(string).FullName };
        }

        protected override string GetDisplayText(object value)
        {
            var property = value as StaticColumnProperty;
            return property != null ? property.Name : base.GetDisplayText(value);
        }
    }

    /// <summary>
    /// Collection editor for name/value properties, listing each by name.
    /// </summary>
    public class ConfigPropertyEditor : CollectionEditor2
    {
        public ConfigPropertyEditor(Type type) : base(type) { }

        protected override object CreateInstance(Type itemType)
        {
            return new ConfigProperty(string.Empty, string.Empty);
        }

        protected override string GetDisplayText(object value)
        {
            var property = value as ConfigProperty;
            return property != null ? property.Name : base.GetDisplayText(value);
        }
    }
}
