using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    /// <summary>
    /// A SQL Server column; the T-SQL scripts of SqlColumn apply as they are.
    /// </summary>
    public class MsSqlColumn : SqlColumn
    {
        public MsSqlColumn(SqlDatabase database) : base(database) { }

        public MsSqlColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length, bool identity)
            : base(database, id, name, datatypename, nullable, length, identity)
        {
        }

        public override SqlColumn Clone()
        {
            MsSqlColumn c = new MsSqlColumn(Database, Id, Name, DataTypeName, Nullable ? 1 : 0, Length, Identity);
            c.PrimaryKey = PrimaryKey;
            c.Seed = Seed;
            c.Increment = Increment;
            c.Precision = Precision;
            c.Scale = Scale;
            c.IsGuidColumn = IsGuidColumn;
            if (Default != null)
                c.Default = new SqlDefault(Default.Database, Default.Id, Default.Name, Default.Default);
            return c;
        }
    }
}
