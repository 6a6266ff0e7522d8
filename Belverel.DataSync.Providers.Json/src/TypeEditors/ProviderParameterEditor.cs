/*
 * Edits a collection of ProviderParameter items, creating each new entry with an empty Name and
 * listing entries by their Name.
 */
using Belverel.DataSync.Providers.UI;
using System;

namespace Belverel.DataSync.Providers.Json.TypeEditors
{
    public class ProviderParameterEditor : CollectionEditor2
    {
        public ProviderParameterEditor(Type type) : base(type)
        {
        }

        protected override object CreateInstance(Type itemType)
        {
            return new ProviderParameter { Name = string.Empty };
        }

        protected override string GetDisplayText(object value)
        {
            ProviderParameter item = value as ProviderParameter;

            if (item != null)
                return item.Name;

            // Items that are not ProviderParameter fall back to the base editor's display text.
            return base.GetDisplayText(value);
        }
    }
}
