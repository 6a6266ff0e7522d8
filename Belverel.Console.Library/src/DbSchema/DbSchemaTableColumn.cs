/*
 * Column model read by the writers: the data type and default choices, which each writer maps to
 * its own SQL, plus nullability, identity and length.
 */
namespace Belverel.Console.Library.DbSchema
{   
    public enum DbSchemaColumnDataType
    {
        Integer,
        BigInteger,
        Boolean,
        DateTime,
        VarString,
        Text,
        UniqueIdentifier,
        Blob
    }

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

    public class DbSchemaTableColumn
    {
        public string Name { get; set; }
        public DbSchemaColumnDataType Type { get; set; }
        public bool Identity { get; set; }
        public bool PrimaryKey { get; set; }
        public bool NotNull { get; set; }
        /// <summary>
        /// Read only for VarString columns, where it becomes the nvarchar or varchar length.
        /// </summary>
        public int Length { get; set; }
        public DbSchemaColumnDefault Default { get; set; }
    }
}
