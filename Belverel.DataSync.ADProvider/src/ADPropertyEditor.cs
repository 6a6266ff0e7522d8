/*
 * Collection editor for ADProperty lists. New entries start as a writable, parsed string property
 * with placeholder names. Items are listed by their display Name, and anything that is not an
 * ADProperty falls back to the base text.
 */
namespace Belverel.DataSync.ADProvider
{
    using System;
    using Design;

    public class ADPropertyEditor : CollectionEditor2
    {
        public ADPropertyEditor(Type type)
            : base(type)
        {            
        }

        protected override object CreateInstance(Type itemType)
        {
            return new ADProperty
            {
                AdName = "New AD Name",
                Name = "New Property Name",
                DataType = typeof(string).FullName,
                ReadOnly = false,
                TryParseValue = true
            };
        }

        protected override string GetDisplayText(object value)
        {
            var v = value as ADProperty;

            if (v != null)
            {
                return v.Name;
            }

            return base.GetDisplayText(value);
        }
    }
}
