/*
 * Names the two database engines: SQL Server and PostgreSQL.
 */
namespace Belverel.Console.Library.Interfaces
{
    public enum DbEngine
    {
        SqlServer,
        PostgreSQL
    }
}
