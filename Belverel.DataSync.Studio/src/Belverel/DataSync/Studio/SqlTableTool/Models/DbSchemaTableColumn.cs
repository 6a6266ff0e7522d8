/*
 * Holds one column's definition: name, data type, length, precision and scale, key, identity and
 * nullability flags, and default.
 */
namespace Belverel.DataSync.Studio.SqlTableTool.Models
{
    public class DbSchemaTableColumn
    {
        public string Name { get; set; }
        public DbSchemaColumnDataType Type { get; set; }
        public int Length { get; set; } = -1;
        public bool Identity { get; set; }
        public bool PrimaryKey { get; set; }
        public bool NotNull { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public DbSchemaColumnDefault Default { get; set; }
        /// <summary>
        /// Precision and Scale apply only when Type is Decimal.
        /// </summary>
        public bool IsPrecisionScaleType => Type == DbSchemaColumnDataType.Decimal;
    }
}
