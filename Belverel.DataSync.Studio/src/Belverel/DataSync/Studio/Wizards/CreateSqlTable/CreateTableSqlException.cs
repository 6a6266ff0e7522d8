using System;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable
{
    /// <summary>
    /// A CREATE TABLE statement failed; SqlQuery holds the statement.
    /// </summary>
    internal class CreateTableSqlException : Exception
    {
        public CreateTableSqlException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string SqlQuery { get; set; }
    }
}
