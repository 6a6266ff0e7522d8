/*
 * Holds per-column schema entries and two comparison flags; the DataTable constructor fills the
 * entries, one per column, in column order.
 */
using System.Collections.Generic;
using System.Data;

namespace SQLServerQuickStart
{
    public class DataSchema
    {
        public List<DataSchemaItem> Map { get; set; }
        public bool IgnoreCase { get; set; }
        public bool EmptyStringAndNullAreEqual { get; set; }

        public DataSchema()
        {
            IgnoreCase = true;
            EmptyStringAndNullAreEqual = false;
            Map = new List<DataSchemaItem>();
        }

        public DataSchema(DataTable dt)
            : this()
        {
            Map.Clear();

            foreach (DataColumn dc in dt.Columns)
            {
                bool unique = dc.Unique;

                // A column counts as unique if DataColumn.Unique is set or its name matches any
                // primary-key column.
                foreach (DataColumn pkdc in dt.PrimaryKey)
                {
                    if (pkdc.ColumnName == dc.ColumnName)
                        unique = true;
                }

                // Each entry uses the column name for all three names and is never ignored.
                DataSchemaItem dsi = new DataSchemaItem(dc.ColumnName, dc.DataType, unique, false, dc.AllowDBNull, dc.MaxLength);
                dsi.ReadOnly = dc.ReadOnly;
                Map.Add(dsi);
            }
        }
    }
}
