/*
 * Describes a SQL Server user-defined type and scripts its creation as an sp_addtype call guarded
 * by a systypes existence check. For ids up to 256, BaseType falls back to Name. That value feeds
 * both the precision/scale test and the type text written into the script.
 */
using System;
using System.Data.SqlClient;
using System.Text;

using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    /// <summary>
    /// SQL Server user-defined data type. Name decides the GUID flag and BaseType the precision/scale
    /// flag, compared case-insensitively.
    /// </summary>
    public class MsSqlType : SqlType
    {
        public override bool IsGuidType
        {
            get { return String.Compare(Name, "uniqueidentifier", true) == 0; }
        }

        public override string BaseType
        {
            get
            {
                // System types!
                if (Id <= 256)
                    return Name;

                return base.BaseType;
            }
            set
            {
                base.BaseType = value;
            }
        }

        public override bool IsPrecisionScale
        {
            get
            {
                if (String.Compare(BaseType, "decimal", true) == 0)
                    return true;

                if (String.Compare(BaseType, "numeric", true) == 0)
                    return true;

                return false;
            }
        }

        public MsSqlType(SqlDatabase database)
            : base(database)
        {

        }

        public MsSqlType(SqlDatabase database, int id, string name, int length, bool variable, bool allowNull)
            : base(database, id, name, length, variable, allowNull)
        {

        }

        public override string ScriptCreate()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("IF NOT EXISTS(SELECT name FROM systypes WHERE name = N'{0}')\n", Name);
            sb.AppendFormat("exec sp_addtype N'{0}', ", Name);

            // Variable length is checked first. A variable type with BaseType varchar and Length
            // 50 scripts 'varchar(50)'. A decimal with Precision 18 and Scale 2 scripts
            // 'decimal(18, 2)'. Any other type scripts just its base name.
            if (Variable)
            {
                sb.AppendFormat("'{0}({1})', ", BaseType, Length);
            }
            else if (IsPrecisionScale)
            {
                sb.AppendFormat("'{0}({1}, {2})', ",
                    BaseType, Precision, Scale);
            }
            else
            {
                sb.AppendFormat("'{0}', ", BaseType);
            }

            if (AllowNull)
                sb.Append("'NULL'");
            else
                sb.Append("'NOT NULL'");

            sb.Append("\n");

            // The text handed to AppendGo is the existence check, then the sp_addtype line ending
            // in the null clause and a newline.
            return AppendGo(sb.ToString());
        }
    }
}
