#region Using Directives

using Belverel.SQLTools.Common;

#endregion

namespace Belverel.SQLTools.MsAccess
{
    /// <summary>
    /// A column of an Access table; the scripts of SqlColumn already use Access's bracket quoting.
    /// </summary>
    public class MsAccessColumn : SqlColumn
    {
        public MsAccessColumn(SqlDatabase database) : base(database) { }
        public MsAccessColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length, bool identity) : base(database, id, name, datatypename, nullable, length, identity) { }

        public override SqlColumn Clone()
        {
            MsAccessColumn c = new MsAccessColumn(Database, Id, Name, DataTypeName, Nullable ? 1 : 0, Length, Identity);
            c.PrimaryKey = PrimaryKey;
            c.Precision = Precision;
            c.Scale = Scale;
            if (Default != null)
                c.Default = new SqlDefault(Default.Database, Default.Id, Default.Name, Default.Default);
            return c;
        }
    }
}
