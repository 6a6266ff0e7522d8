/*
 * Column definition for a store table: its position, column and display names, value transform,
 * data type and length, null and uniqueness flags, and a System flag.
 */
namespace Belverel.Console.Library.Entities
{
    public class StoreTableColumn
    {
        public int ID { get; set; }
        public int Index { get; set; }
        public string ColumnName { get; set; }
        public string DisplayName { get; set; }
        public string ValueTransform { get; set; }
        public string DataType { get; set; }
        public int Length { get; set; }
        public bool AllowNull { get; set; }
        public bool Unique { get; set; }
        public bool System { get; set; }
    }
}
