/*
 * Supplies a string converter whose suggested values are the Delete and Create names of
 * SynchronisationOption, in that order.
 */
using System.ComponentModel;
using Belverel.DataSync;

internal sealed class SynchronisationOptionConverter : StringConverter
{
    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
        return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
        // Returning false lets a user type values other than the two suggested names.
        return false;
    }

    public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        string[] values = new string[] { SynchronisationOption.Delete.ToString(), SynchronisationOption.Create.ToString() };

        return new TypeConverter.StandardValuesCollection(values);
    }
}
