/*
 * Collection editor whose new items start as empty strings and which shows each item through
 * ToString.
 */
using System;

internal sealed class StringTypedEditor : DpiAwareCollectionEditor
{
    public StringTypedEditor(Type type) : base(type)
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
