using System;
using System.Collections.Generic;
using Belverel.DataSync;
using Belverel.DataSync.Providers;

namespace _TEMPLATE_NAMESPACE_PROVIDER_
{
    /// <summary>
    /// Data Sync reader for _TEMPLATE_PROVIDER_: GetDefaultDataSchema gives the columns, GetDataTable
    /// the rows. Public properties are the settings shown in the Studio's property grid.
    /// </summary>
    [ProviderInfo(Name = "_TEMPLATE_PROVIDER_", Description = "_TEMPLATE_PROVIDER_ Data Provider", Group = "Other")]
    public class _TEMPLATE_PROVIDER_DataSourceReader : DataReaderProviderBase
    {
        public override DataSchema GetDefaultDataSchema()
        {
            return new DataSchema
            {
                Map =
                {
                    new DataSchemaItem("ID", typeof(int), true, false, false, -1),
                    new DataSchemaItem("Name", typeof(string), false, false, true, 100)
                }
            };
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var mapping = new DataSchemaMapping(SchemaMap, Side);

            foreach (var item in GetItems())
            {
                var newRow = dt.NewRow();

                foreach (var column in SchemaMap.GetIncludedColumns())
                {
                    var sourceColumn = mapping.MapColumnToDestination(column);

                    if (item.ContainsKey(sourceColumn))
                    {
                        newRow[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(item[sourceColumn], column.DataType);
                    }
                }

                if (dt.Rows.Add(newRow) == DataTableStore.ABORT)
                {
                    break;
                }
            }

            return dt;
        }

        /// <summary>
        /// The rows of the data source, one dictionary of column values each: read them here.
        /// </summary>
        private IEnumerable<Dictionary<string, object>> GetItems()
        {
            yield return new Dictionary<string, object> { { "ID", 1 }, { "Name", "First" } };
        }
    }
}
