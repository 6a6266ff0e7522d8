/*
 * Gives the Access provider its own SqlType subclass; both constructors pass their arguments to
 * SqlType unchanged and add no behaviour.
 */
#region Using Directives


using Belverel.SQLTools.Common;

#endregion

namespace Belverel.SQLTools.MsAccess
{
    public class MsAccessType : SqlType
    {
        public MsAccessType(SqlDatabase database) : base(database) { }
        public MsAccessType(SqlDatabase database, int id, string name, int length, bool variable, bool allowNull) : base(database, id, name, length, variable, allowNull) { }
    }
}
