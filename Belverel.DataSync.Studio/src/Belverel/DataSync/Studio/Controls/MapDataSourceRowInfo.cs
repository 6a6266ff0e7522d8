/*
 * Copies one mapping grid row into a flat object whose properties carry Category, DisplayName,
 * ReadOnly and Description attributes, the metadata a PropertyGrid reads to group, label and lock
 * them. The row constructor reads each cell by column name. A cell holding DBNull is skipped, so
 * its property keeps its default. The parameterless constructor builds an empty instance.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Controls
{
    internal class MapDataSourceRowInfo
    {
        /// <summary>
        /// All properties keep their defaults here: null strings, zero Length, false flags and the
        /// zero value of DataSchemaCompareMode.
        /// </summary>
        public MapDataSourceRowInfo()
        {
            
        }

        /// <summary>
        /// The row must have cells named Name, ColumnName, Ignore, MaxLength, ReadOnly, Dynamic,
        /// Lookup, LookupName, LookupColumnName, DataCompareMode and TriggerUpdate, because the
        /// cell indexer throws for an unknown column name. Only DBNull is tested, not a null cell
        /// value.
        /// </summary>
        public MapDataSourceRowInfo(DataGridViewRow row)
        {
            // The Name cell wins unless it is DBNull or the text "Deleted". Otherwise ColumnName
            // is tried with the same test, and if both fail Name stays null. For example, Name
            // "Deleted" and ColumnName "Total" give Total. The string cast throws if the cell
            // holds a non-string value.
            if (row.Cells["Name"].Value != DBNull.Value && (string)row.Cells["Name"].Value != "Deleted") //Not Deleted
            {
                this.Name = row.Cells["Name"].Value as string;
            }
            else if (row.Cells["ColumnName"].Value != DBNull.Value && (string) row.Cells["ColumnName"].Value != "Deleted") //Not Deleted
            {
                this.Name = row.Cells["ColumnName"].Value as string;
            }

            if (row.Cells["Ignore"].Value != DBNull.Value)
            {
                // Convert.ToBoolean accepts a bool, or the text "True" or "False" in any case. A
                // nonzero number gives true, and any other text throws FormatException.
                this.Ignore = Convert.ToBoolean(row.Cells["Ignore"].Value,CultureInfo.InvariantCulture);
            }

            if (row.Cells["MaxLength"].Value != DBNull.Value)
            {
                // The grid's MaxLength cell fills Length. A value beyond the Int32 range throws
                // OverflowException.
                this.Length = Convert.ToInt32(row.Cells["MaxLength"].Value, CultureInfo.InvariantCulture);
            }

            if (row.Cells["ReadOnly"].Value != DBNull.Value)
            {
                this.ReadOnly = Convert.ToBoolean(row.Cells["ReadOnly"].Value, CultureInfo.InvariantCulture);
            }

            if (row.Cells["Dynamic"].Value != DBNull.Value)
            {
                this.Dynamic = Convert.ToBoolean(row.Cells["Dynamic"].Value, CultureInfo.InvariantCulture);
            }

            if (row.Cells["Lookup"].Value != DBNull.Value)
            {
                this.Lookup = Convert.ToBoolean(row.Cells["Lookup"].Value, CultureInfo.InvariantCulture);
            }

            if (row.Cells["LookupName"].Value != DBNull.Value)
            {
                // ToString keeps the text form of whatever object the cell holds.
                this.LookupName = row.Cells["LookupName"].Value.ToString();
            }
            if (row.Cells["LookupColumnName"].Value != DBNull.Value)
            {
                this.LookupColumnName = row.Cells["LookupColumnName"].Value.ToString();
            }

            if (row.Cells["DataCompareMode"].Value != DBNull.Value)
            {
                // With ignoreCase true, a member name matches in any letter case. A numeric string
                // is also accepted, and an unrecognised name throws ArgumentException, aborting
                // the constructor.
                this.Mode = (DataSchemaCompareMode)Enum.Parse(typeof(DataSchemaCompareMode), row.Cells["DataCompareMode"].Value.ToString(),true);
            }

            if (row.Cells["TriggerUpdate"].Value != DBNull.Value)
            {
                this.TriggerUpdate = Convert.ToBoolean(row.Cells["TriggerUpdate"].Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Column Name
        /// </summary>
        [Category("Column")]
        [DisplayName("Name")]
        [ReadOnly(true)]
        [Description("Name of Column.")]
        public string Name { get; set; }

        /// <summary>
        /// Column Length
        /// </summary>
        [Category("Column")]
        [DisplayName("Length")]
        [Description("Length of this DataType")]
        public int Length { get; set; }

        /// <summary>
        /// Column is ReadOnly
        /// </summary>
        [Category("Column")]
        [DisplayName("Read Only")]
        [Description("This column contains read only data.")]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Column is Dynamic. This is relevant to data providers that have a dynamic schema (excel, database schemas etc..)
        /// </summary>
        [Category("Column")]
        [DisplayName("Dynamic")]
        [ReadOnly(true)]
        [Description("This column is a dynamic column.")]
        public bool Dynamic { get; set; }

        /// <summary>
        /// The Column is a Lookup
        /// </summary>
        [Category("Lookup")]
        [DisplayName("IsLookup")]
        [ReadOnly(true)]
        [Description("This column is a lookup column.")]
        public bool Lookup { get; set; }

        /// <summary>
        /// Datasource of Lookup
        /// </summary>
        [Category("Lookup")]
        [DisplayName("Lookup Datasource")]
        [ReadOnly(true)]
        [Description("Datasource of this Lookup.")]
        public string LookupName { get; set; }

        /// <summary>
        /// Datasource Column of Lookup
        /// </summary>
        [Category("Lookup")]
        [DisplayName("Lookup Column")]
        [ReadOnly(true)]
        [Description("Datasource Column of this Lookup.")]
        public string LookupColumnName { get; set; }

        /// <summary>
        /// Column is ignored
        /// </summary>
        [Category("Data Compare")]
        [DisplayName("Ignore")]
        [Description("Ignore this Column when comparing Data")]
        public bool Ignore { get; set; }

        /// <summary>
        /// CompareMode
        /// </summary>
        [Category("Data Compare")]
        [DisplayName("Mode")]
        [Description("Column Data Comparision Mode")]
        public DataSchemaCompareMode Mode { get; set; }

        /// <summary>
        /// Trigger Update
        /// </summary>
        [Category("Data Compare")]
        [DisplayName("Trigger Update")]
        [Description("Changes in this column trigger an UPDATE action.")]
        public bool TriggerUpdate { get; set; }
     
    }
}
