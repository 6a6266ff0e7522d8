using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// Data types and columns read from a provider's ADO.NET schema collections (DataTypes, Columns);
    /// the EffiProz and SQL Server Compact schema providers load theirs through it.
    /// </summary>
    public static class SchemaCollectionLoader
    {
        /// <summary>
        /// Types come from the DataTypes collection, after an UNKNOWN entry (id 0) that unmatched ids fall back to.
        /// </summary>
        public static void LoadDataTypes(SqlSchemaProvider provider, ref List<SqlDataType> dataTypes)
        {
            if (dataTypes == null)
            {
                dataTypes = new List<SqlDataType>
                {
                    new SqlDataType { Id = 0, BaseName = "UNKNOWN", Name = "UNKNOWN", ClrType = typeof(string), VariableLength = false }
                };

                if (provider.ProviderSupports("DataTypes"))
                {
                    foreach (DataRow row in provider.GetSchema("DataTypes").Rows)
                    {
                        if (row["ProviderDbType"] == DBNull.Value)
                            continue;

                        var dataType = new SqlDataType
                        {
                            Id = Convert.ToInt32(row["ProviderDbType"], CultureInfo.InvariantCulture),
                            BaseName = row["TypeName"].ToString(),
                            Name = row["TypeName"].ToString(),
                            ClrType = Type.GetType(row["DataType"].ToString()),
                            VariableLength = row["IsFixedLength"] != DBNull.Value && !Convert.ToBoolean(row["IsFixedLength"], CultureInfo.InvariantCulture)
                        };

                        if (row.Table.Columns.Contains("ColumnSize") && row["ColumnSize"] != DBNull.Value)
                        {
                            dataType.Length = Convert.ToInt64(row["ColumnSize"], CultureInfo.InvariantCulture);
                        }

                        dataTypes.Add(dataType);
                    }
                }
            }
        }

        /// <summary>
        /// Columns in ordinal order from the Columns collection, with key, nullability, size, precision and scale.
        /// </summary>
        public static List<SqlColumn> LoadColumns(SqlSchemaProvider provider, Func<string, bool> toBoolean, string schema, string name)
        {
            var list = new List<SqlColumn>();

            if (!provider.ProviderSupports("Columns"))
                return list;

            DataTable columns = provider.GetSchema("Columns", new[] { null, schema, name });
            string nameColumn = FindColumn(columns, "COLUMN_NAME");
            string nullableColumn = FindColumn(columns, "IS_NULLABLE", "NULLABLE");
            string typeColumn = FindColumn(columns, "DATA_TYPE", "TYPE_NAME");
            string keyColumn = FindColumn(columns, "PRIMARY_KEY");
            string sizeColumn = FindColumn(columns, "CHARACTER_MAXIMUM_LENGTH", "COLUMN_SIZE");
            string precisionColumn = FindColumn(columns, "NUMERIC_PRECISION");
            string scaleColumn = FindColumn(columns, "NUMERIC_SCALE");
            columns.DefaultView.Sort = String.Format("{0} ASC", FindColumn(columns, "ORDINAL_POSITION"));

            foreach (DataRowView row in columns.DefaultView)
            {
                var column = new SqlColumn
                {
                    Name = row[nameColumn].ToString(),
                    AllowNull = nullableColumn != null && toBoolean(row[nullableColumn].ToString()),
                    DataType = provider.GetSqlDataType(row[typeColumn])
                };

                if (keyColumn != null && row[keyColumn] != DBNull.Value)
                    column.PrimaryKey = toBoolean(row[keyColumn].ToString());

                if (sizeColumn != null && row[sizeColumn] != DBNull.Value)
                    column.DataTypeLength = Convert.ToInt64(row[sizeColumn], CultureInfo.InvariantCulture);

                if (precisionColumn != null && row[precisionColumn] != DBNull.Value)
                    column.Precision = Convert.ToInt32(row[precisionColumn], CultureInfo.InvariantCulture);

                if (scaleColumn != null && row[scaleColumn] != DBNull.Value)
                    column.Scale = Convert.ToInt32(row[scaleColumn], CultureInfo.InvariantCulture);

                list.Add(column);
            }

            return list;
        }

        /// <summary>
        /// The first of the given column names the collection holds, or null.
        /// </summary>
        private static string FindColumn(DataTable table, params string[] names)
        {
            foreach (var n in names)
            {
                if (table.Columns.Contains(n))
                    return table.Columns[n].ColumnName;
            }
            return null;
        }
    }
}
