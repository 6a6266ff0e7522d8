/*
 * Eleven column types for the table tool models: integers of three widths, numbers, text,
 * identifiers and blobs.
 */
namespace Belverel.DataSync.Studio.SqlTableTool.Models
{
    public enum DbSchemaColumnDataType
    {
        TinyInt,
        Integer,
        BigInteger,
        Double,
        Decimal,
        Boolean,
        DateTime,
        VarString,
        Text,
        UniqueIdentifier,
        Blob
    }
}
