/*
 * Holds a column-schema grid with one row per column (primary key, identity, name, type, length,
 * nullability), and fills in defaults when each new row is created.
 */
using System;
using System.Data;

namespace Belverel.DataSync.Studio.SqlTableTool
{
    class SqlTableDataTable : DataTable
    {
        public SqlTableDataTable()
        {
            this.Columns.Add("Primary", typeof(Boolean));
            this.Columns.Add("Identity", typeof(Boolean));
            this.Columns.Add("Column Name", typeof(string));
            this.Columns.Add("Data Type", typeof(string));
            this.Columns.Add("Length", typeof(int));
            this.Columns.Add("Allow Null", typeof(Boolean));
        }

        /// <summary>
        /// Fills defaults for each row built through NewRow, leaving Column Name and Length as
        /// DBNull.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)        
        {
            DataRow r = base.NewRowFromBuilder(builder);

            if (r["Primary"] == DBNull.Value)
            {
                r["Primary"] = false;
            }

            if (r["Identity"] == DBNull.Value)
            {
                r["Identity"] = false;
            }

            if (r["Data Type"] == DBNull.Value)
            {
                // An unset type defaults to "System.String".
                r["Data Type"] = typeof(string).FullName;
            }

            // Runs after Primary is defaulted, so the conversion never sees DBNull; a primary-key
            // column starts non-nullable and any other column starts nullable.
            if (r["Allow Null"] == DBNull.Value)
            {
                r["Allow Null"] = !DataSchemaTypeConverter.ConvertTo<Boolean>(r["Primary"]);
            }

            return r;
        }
    }
}
