/*
 * Suggests the keys of CsvFileOptions.SeperatorChars() as values for a string property, rebuilt on
 * each call; the list is not exclusive, so other separator text can still be entered.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Csv.TypeConverters
{
    class SeperatorTypeConverter : StringConverter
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
            var list = new List<string>();

            foreach (var seperator in CsvFileOptions.SeperatorChars().Keys)
            {
                list.Add(seperator);
            }

            return new StandardValuesCollection(list);
        }
    }
}
