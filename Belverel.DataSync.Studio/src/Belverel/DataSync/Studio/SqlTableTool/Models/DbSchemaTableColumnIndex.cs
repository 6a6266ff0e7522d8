/*
 * Describes a table index or primary key and builds its name from the table and a hash of its
 * column list.
 */
using Belverel.DataSync.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.DataSync.Studio.SqlTableTool.Models
{
    public class DbSchemaTableColumnIndex
    {
        public string Name { get; set; }
        public bool PrimaryKey { get; set; }
        public bool Clustered { get; set; }
        public bool Unique { get; set; }
        public IList<string> Columns { get; set; } = new List<string>();
        public IList<string> Include { get; set; } = new List<string>();
        public DbSchemaTableColumnIndexType Type { get; set; }
        /// <summary>
        /// Replaces the words Schema and Name in the format with the table's values, then adds a PK
        /// or IX prefix and the first six characters of the columns' hash; the format "Schema_Name"
        /// for dbo.Orders gives "PK_dbo_Orders_" followed by those six characters.
        /// </summary>
        public string GetName(HashHelper h, DbSchemaTable t, string indexNameFormat)
        {
            var hashtext = h.GetHashAsString(DataSchemaTypeConverter.ConvertTo<string>(Columns.ToArray())).Substring(0, 6);
            var n = indexNameFormat.Replace("Schema", t.Schema).Replace("Name", t.Name);
            return (PrimaryKey ? "PK" : "IX") + "_" +  n + "_" + hashtext;
        }
    }
}
