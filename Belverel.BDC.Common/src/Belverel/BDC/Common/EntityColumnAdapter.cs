/*
 * Turns either an ADO.NET DataColumn or a schema SqlColumn into an EntityColumn; the DataColumn's
 * Unique flag and the SqlColumn's PrimaryKey flag fill the same third constructor argument.
 */
using System.Data;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Common
{
    public class EntityColumnAdapter
    {
        public EntityColumnAdapter()
        {
        }

        public EntityColumn CreateFrom(DataColumn column)
        {
            return new EntityColumn(column.ColumnName, column.DataType.ToString(), column.Unique);
        }

        public EntityColumn CreateFrom(SqlColumn column)
        {
            return new EntityColumn(column.Name, SqlTypeConverter.ToTypeName(column), column.PrimaryKey);
        }
    }
}
