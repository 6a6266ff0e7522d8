using System;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MySql
{
    /// <summary>
    /// Provides information about each of the different types of data that a column, parameter, or variable can hold in a MySQL database.
    /// </summary>
    public class MySqlType : SqlType
    {
        /// <summary>
        /// true if this type is scalable.
        /// </summary>
        public override bool IsPrecisionScale
        {
            // Only decimal and numeric, compared case-insensitively, take precision and scale:
            // "DECIMAL" gives true, "float" false.
            get
            {
                if (String.Compare(Name, "decimal", true) == 0)
                {
                    return true;
                }
                else if (String.Compare(Name, "numeric", true) == 0)
                {
                    return true;
                }
                return false;
            }
            
        }

        /// <summary>
        /// Adds no MySQL-specific state beyond the base type.
        /// </summary>
        public MySqlType(SqlDatabase database)
            : base(database)
        {
        }

        /// <summary>
        /// Provides information about each of the different types of data that a column, parameter, or variable can hold in a MySQL database.
        /// </summary>
        /// <param name="database">The SqlDatabase instance</param>
        /// <param name="id">The id of this instance.</param>
        /// <param name="name">The name of this instance.</param>
        /// <param name="length">The length of any variable data.</param>
        /// <param name="variable">Is this type variable.</param>
        /// <param name="allowNull">Is this type allowed to be null.</param>
        public MySqlType(SqlDatabase database, int id, string name, int length, bool variable, bool allowNull)
            : base(database, id, name, length, variable, allowNull)
        {
        }
    }
}
