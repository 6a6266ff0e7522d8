/*
 * Column defaults: none, a new identifier, the current time, or 0 to 3.
 */
namespace Belverel.DataSync.Studio.SqlTableTool.Models
{
    public enum DbSchemaColumnDefault
    {
        None,
        NewUniqueIdentifier,
        CurrentDateTime,
        Zero,
        One,
        Two,
        Three
    }
}
