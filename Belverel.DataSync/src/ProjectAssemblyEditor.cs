/*
 * Collection editor whose new items start as empty strings and whose items show their ToString
 * text.
 */
using System;

namespace Belverel.DataSync
{
    internal class ProjectAssemblyEditor : CollectionEditor2
    {
        public ProjectAssemblyEditor(Type type) : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            return string.Empty;
        }

        protected override string GetDisplayText(object value)
        {
            return value.ToString();
        }
    }
}
