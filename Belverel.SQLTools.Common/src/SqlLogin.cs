using System;

namespace Belverel.SQLTools.Common
{
    public abstract class SqlLogin : SqlObject
    {
        public SqlLogin( SqlDatabase database ) : base( database ) { }

        public SqlLogin( SqlDatabase database, string name )
            : base(database, 0, name)
        {
            if (Name.IndexOf("\\") == -1)
            {
                this.TypeName = "Standard";
            }
            else
            {
                this.TypeName = "Windows";
            }
        }
    }
}
