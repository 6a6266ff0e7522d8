using System;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Belverel.DataSync.Studio.Wizards.CreateAccessDatabase
{
    /// <summary>
    /// Creates an Access database file (ADOX catalog over COM) and tables in it (OLE DB DDL).
    /// Both need the Access database engine, which only Windows has.
    /// </summary>
    internal class AccessDatabaseHelper
    {
        public string GetConnectionString(string fileName)
        {
            return $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={fileName};Persist Security Info=False";
        }

        public void CreateDatabase(string fileName)
        {
            var catalogType = Type.GetTypeFromProgID("ADOX.Catalog");
            if (catalogType == null)
                throw new PlatformNotSupportedException("Creating an Access database needs the ADOX catalog (Microsoft Access database engine), which is not installed.");

            dynamic catalog = Activator.CreateInstance(catalogType);
            catalog.Create(GetConnectionString(fileName));
            catalog.ActiveConnection.Close();
        }

        /// <summary>
        /// CREATE TABLE for the schema's columns, with the key columns as primary key.
        /// </summary>
        public string GetTableScript(DataSchema schema, string tableName)
        {
            var sb = new StringBuilder();
            sb.Append("CREATE TABLE [").Append(tableName).Append("] (");
            sb.Append(string.Join(", ", schema.Map.Select(c => $"[{c.ColumnDisplayNameA}] {AccessType(c)}{(c.AllowNull ? string.Empty : " NOT NULL")}")));
            var keys = schema.Map.Where(c => c.Unique).Select(c => $"[{c.ColumnDisplayNameA}]").ToList();
            if (keys.Count > 0)
                sb.Append(", PRIMARY KEY (").Append(string.Join(", ", keys)).Append(")");
            sb.Append(")");
            return sb.ToString();
        }

        private static string AccessType(DataSchemaItem c)
        {
            var t = c.DataType ?? typeof(string);
            if (t == typeof(int) || t == typeof(short) || t == typeof(byte)) return "INTEGER";
            if (t == typeof(long) || t == typeof(decimal)) return "DECIMAL(28, 8)";
            if (t == typeof(double) || t == typeof(float)) return "DOUBLE";
            if (t == typeof(bool)) return "BIT";
            if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) return "DATETIME";
            if (t == typeof(Guid)) return "GUID";
            if (t == typeof(byte[])) return "LONGBINARY";
            return c.Length > 0 && c.Length <= 255 ? $"TEXT({c.Length})" : "MEMO";
        }

        public void ExecuteNonQuery(string connectionString, string sql)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException();
            using (var connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                using (var command = new OleDbCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
