/*
 * Holds descriptive values for one database file as plain strings that default to empty rather
 * than null. Setters store values unchanged with no parsing or validation, so sizes and growth
 * keep whatever text the loader supplied. The static lookup forwards a server and file name to
 * MsSqlServer.GetSqlDatabaseFiles and returns that collection unchanged.
 */
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class SqlDatabaseFile : SqlObject
    {
        /// <summary>
        /// With empty-string defaults, an unset property reads as empty text, so callers need no
        /// null check.
        /// </summary>
        private string _fileName = string.Empty;
        private string _fileGroup = string.Empty;
        private string _size = string.Empty;
        private string _maxSize = string.Empty;
        private string _growth = string.Empty;
        private string _usage = string.Empty;

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public string FileGroup
        {
            get
            {
                return _fileGroup;
            }
            set
            {
                _fileGroup = value;
            }
        }

        /// <summary>
        /// The size is kept as text, so callers must parse it themselves; this class implies no
        /// unit.
        /// </summary>
        public string Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
            }
        }

        public string MaxSize
        {
            get
            {
                return _maxSize;
            }
            set
            {
                _maxSize = value;
            }
        }

        public string Growth
        {
            get
            {
                return _growth;
            }
            set
            {
                _growth = value;
            }
        }

        public string Usage
        {
            get
            {
                return _usage;
            }
            set
            {
                _usage = value;
            }
        }

        public SqlDatabaseFile(SqlDatabase database)
            : base(database)
        {

        }

        public SqlDatabaseFile(SqlDatabase database, int id, string name)
            : base(database, id, name)
        {

        }

        /// <summary>
        /// Unlike MsSqlDatabase.Files, which loads per database, this lookup takes a server and a
        /// file name.
        /// </summary>
        public static SqlObjectCollection GetDatabaseFiles(SqlServer server, string fileName)
        {
            return MsSqlServer.GetSqlDatabaseFiles(server, fileName);
        }
    }
}
