/*
 * Turns a DbSchemaTable model into the text of a create-table statement.
 */
namespace Belverel.DataSync.Studio.SqlTableTool.Interfaces
{
    using Belverel.DataSync.Studio.SqlTableTool.Models;

    public interface IDbSchemaProvider
    {
        string GenerateCreateTableObject(DbSchemaTable table);
    }
}
