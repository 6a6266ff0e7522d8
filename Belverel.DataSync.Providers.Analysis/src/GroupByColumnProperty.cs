/*
 * Grid-editable group-by column whose ColumnName drop-down is filled by SourceColumnTypeConverter,
 * which reads the hidden Reader property to find the source columns.
 */
using System.ComponentModel;
using Belverel.DataSync.Providers.Analysis.TypeConverters;

namespace Belverel.DataSync.Providers.Analysis
{
    public class GroupByColumnProperty
    {
        [Browsable(false)]
        public object Reader { get; set; }

        [Description("Path to Source File")]
        [Category("Property")]
        [TypeConverterAttribute(typeof(SourceColumnTypeConverter))]
        public string ColumnName { get; set; }

        public GroupByColumnProperty()
        {
            ColumnName = string.Empty;
        }

        /// <summary>
        /// Only the first ';'-separated token is used, so "Region;x" gives ColumnName "Region" and
        /// later tokens are ignored.
        /// </summary>
        public static GroupByColumnProperty FromConfigValue(object reader, string value)
        {
            var col = new GroupByColumnProperty();
            col.Reader = reader;
            var tok = value.Split(new char[] { ';' });
            for (int n = 0; n < tok.Length; n++)
            {
                switch (n)
                {
                    case 0:
                        col.ColumnName = tok[n];
                        break;
                }
            }

            return col;
        }
    }
}
