/*
 * Whether a column is backed by a plain index or a constraint.
 */
namespace Belverel.DataSync.Studio.SqlTableTool.Models
{
    public enum DbSchemaTableColumnIndexType
    {
        Index,
        Constraint
    }
}
