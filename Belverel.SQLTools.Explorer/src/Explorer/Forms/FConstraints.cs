using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Lists the check constraints of a table with the script of the selected one, and drops the selected one.
    /// </summary>
    public class FConstraints : FTableObjects
    {
        public FConstraints(SqlTable table) : base(table, "check constraints")
        {
        }

        protected override SqlObjectCollection Items(SqlTable table)
        {
            return table.CheckConstraints;
        }
    }
}
