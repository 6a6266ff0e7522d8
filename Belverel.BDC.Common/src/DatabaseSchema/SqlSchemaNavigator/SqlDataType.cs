/*
 * Holds the description of one database data type: an identifier, a name, a base name, the
 * matching CLR type, whether its length varies, and its length. All of these are plain settable
 * properties with no checks.
 */
using System;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlDataType
    {
        private int _Id;
        private string _name;
        private Type _clrType;
        private string _baseName;
        private bool _variableLength;
        /// <summary>
        /// Stored as a long, so lengths beyond the int range fit.
        /// </summary>
        private long _length;

        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string BaseName
        {
            get { return _baseName; }
            set { _baseName = value; }
        }

        public Type ClrType
        {
            get { return _clrType; }
            set { _clrType = value; }
        }

        public bool VariableLength
        {
            get { return _variableLength; }
            set { _variableLength = value; }
        }

        public long Length
        {
            get { return _length; }
            set { _length = value; }
        }
    }
}
