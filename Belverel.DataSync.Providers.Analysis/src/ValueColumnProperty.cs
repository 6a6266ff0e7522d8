/*
 * Grid-editable value column that names an output column, the source column it reads, an aggregate
 * function and the result's data type. It is built either by ValuePropertyEditor or from a
 * ';'-separated config string.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync;
using Belverel.DataSync.Providers.Analysis.TypeConverters;
using Belverel.DataSync.Providers.Analysis.TypeEditors;

namespace Belverel.DataSync.Providers.Analysis
{
    public class ValueColumnProperty
    {
        [Browsable(false)]
        public object Reader { get; set; }

        [Description("Name for Column")]
        [Category("Property")]
        public string Name { get; set; }
 
        [Description("Source Value Column Name")]
        [Category("Source")]
        [TypeConverterAttribute(typeof(SourceColumnTypeConverter))]
        public string ColumnName { get; set; }

        [Category("Property")]
        [Description("Function to apply to column value.")]
        public AggregateFunctionEnum Function { get; set; }

        [Category("Property")]
        [Description("DataType of column value.")]
        [TypeConverter(typeof(DataTypeListConverter))]
        public string DataType { get; set; }

        /// <summary>
        /// New columns default to Sum over a decimal value.
        /// </summary>
        public ValueColumnProperty()
        {
            Name = string.Empty;
            ColumnName = string.Empty;
            Function = AggregateFunctionEnum.Sum;
            DataType = typeof(decimal).Name;
        }

        /// <summary>
        /// Config format is Name;ColumnName;Function;DataType, and only the tokens present are
        /// applied. Example: "Total;Amount;sum" sets Function to Sum and takes DataType from
        /// GetDataTypeForFunction(Sum), while adding a fourth token such as ";Int32" replaces that
        /// type with the named one.
        /// </summary>
        public static ValueColumnProperty FromConfigValue(object reader, string value)
        {
            var col = new ValueColumnProperty();
            col.Reader = reader;
            var tok = value.Split(new char[] { ';' });
            for (int n = 0; n < tok.Length; n++)
            {
                switch (n)
                {
                    case 0:
                        col.Name = tok[n];
                        break;
                    case 1:
                        col.ColumnName = tok[n];
                        break;
                    case 2:
                        // Case-insensitive; an unknown function name makes Enum.Parse throw.
                        col.Function = (AggregateFunctionEnum)Enum.Parse(typeof(AggregateFunctionEnum), tok[n], true);
                        col.DataType = AnalysisGroupByDataSourceReader.GetDataTypeForFunction(col.Function);
                        break;
                    case 3:
                        // Runs after the function token, so an explicit type always wins over the
                        // one derived from the function.
                        col.DataType = DataTypeConverter.GetType(tok[n]).Name;
                        break;
                }
            }

            return col;
        }
    }
}
