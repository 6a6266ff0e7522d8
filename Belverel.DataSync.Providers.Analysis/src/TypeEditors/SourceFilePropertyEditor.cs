/*
 * Collection editor for source file entries that creates empty items and labels each one by its
 * path.
 */
using System;
using Belverel.DataSync.Providers.UI;

namespace Belverel.DataSync.Providers.Analysis.TypeEditors
{
    internal class SourceFilePropertyEditor : CollectionEditor2
    {
        public SourceFilePropertyEditor(Type type)
            : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            // New items start with an empty FileName until the user picks one.
            return new SourceFileProperty() { };
        }

        protected override string GetDisplayText(object value)
        {
            var item = value as SourceFileProperty;
            if (item != null)
            {
                return item.FileName;
            }
            return base.GetDisplayText(value);
        }
    }
}
