using System.Linq;

namespace Belverel.DataSync
{
    /// <summary>
    /// Helper to create DataSchemas from existing Schema
    /// </summary>
    public static class DataSchemaHelper
    {
        /// <summary>
        /// Schema to new Schema using Column A definitions and columns from included source schema
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        public static DataSchema ToSchemaA(DataSchema schema)
        {
            // A new schema is built, so the source schema's Map is never changed by this method.
            DataSchema result = new DataSchema();

            // Only included columns are copied, in the order GetIncludedColumns returns them; if
            // none are included the result has an empty Map.
            foreach (DataSchemaItem item in schema.GetIncludedColumns())
            {
                // The A-side name and display name are used for the single-sided item, while
                // DataType, Unique, Ignore, AllowNull and Length are copied unchanged.
                result.Map.Add(new DataSchemaItem(item.ColumnNameA, item.ColumnDisplayNameA, item.DataType, item.Unique, item.Ignore, item.AllowNull, item.Length));
            }

            return result;
        }

        /// <summary>
        /// Schema to new Schema using Column B definitions and columns from included source schema
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        public static DataSchema ToSchemaB(DataSchema schema)
        {
            DataSchema result = new DataSchema();

            foreach (DataSchemaItem item in schema.GetIncludedColumns())
            {
                // Same as ToSchemaA but taking the B-side name and display name.
                result.Map.Add(new DataSchemaItem(item.ColumnNameB, item.ColumnDisplayNameB, item.DataType, item.Unique, item.Ignore, item.AllowNull, item.Length));
            }

            return result;
        }

        /// <summary>
        /// Schema to new Schema with Column A and Column B definitions swapped for the columns from included source schema
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        public static DataSchema ToSchemaReverse(DataSchema schema)
        {
            DataSchema result = new DataSchema();

            foreach (DataSchemaItem item in schema.GetIncludedColumns())
            {
                DataSchemaItem newItem = new DataSchemaItem(item.ColumnNameB, item.ColumnNameB, item.ColumnNameA, item.DataType, item.Unique, item.Ignore, item.AllowNull, item.Length);
                // Display names are assigned after construction, so each side ends up with the
                // other side's display name whatever the constructor set.
                newItem.ColumnDisplayNameA = item.ColumnDisplayNameB;
                newItem.ColumnDisplayNameB = item.ColumnDisplayNameA;
                
                result.Map.Add(newItem);
            }

            return result;
        }
    }
}
