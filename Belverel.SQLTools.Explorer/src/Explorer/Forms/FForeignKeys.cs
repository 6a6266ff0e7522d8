using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Lists the foreign keys of a table with the script of the selected one, and drops the selected one.
    /// </summary>
    public class FForeignKeys : FTableObjects
    {
        public FForeignKeys(SqlTable table) : base(table, "foreign keys")
        {
        }

        protected override SqlObjectCollection Items(SqlTable table)
        {
            return table.Relationships;
        }
    }
}
