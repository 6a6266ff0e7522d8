using System.ComponentModel;

namespace Belverel.DataSync.Providers.MSCrm2011.TypeConverters
{
    /// <summary>
    /// Offers 1 to 8 parallel requests in the grid; other whole numbers may still be typed.
    /// </summary>
    internal class ThreadTypeConverter : Int32Converter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { 1, 2, 3, 4, 5, 6, 7, 8 });
        }
    }
}
