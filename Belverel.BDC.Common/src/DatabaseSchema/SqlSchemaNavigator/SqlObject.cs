/*
 * Base for named database objects. It holds the provider, database, schema and name, and produces
 * from them a display name and a quoted qualified name. DisplayName is recomputed each time Name
 * is set.
 */
using System;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlObject
    {
        private string _schema;
        private string _name;
        private string _displayName;
        private string _databaseName;
        private ISqlSchemaProvider _provider;

        public ISqlSchemaProvider Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }
        
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                FormatDisplayName();
            }
        }
        
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        /// <summary>
        /// Schema is assigned before Name because setting Name computes DisplayName from Schema. In
        /// the other order, the schema would be missing from the display name.
        /// </summary>
        public SqlObject(ISqlSchemaProvider provider, string databaseName, string schema, string name)
        {
            Provider = provider;
            DatabaseName = databaseName;
            Schema = schema;
            Name = name;
        }

        /// <summary>
        /// Keeps the trimmed text before the first semicolon and adds the schema in parentheses, so
        /// name "Orders;1" with schema dbo gives "Orders (dbo)". Changing Schema later does not
        /// refresh DisplayName.
        /// </summary>
        private void FormatDisplayName()
        {
            string objectName = Name.Trim();

            string[] parts = objectName.Split(';');

            if (parts.Length > 0)
            {
                objectName = parts[0];
            }

            if (!String.IsNullOrEmpty(Schema))
            {
                DisplayName = String.Format("{0} ({1})", objectName, Schema);
            }
            else
            {
                DisplayName = objectName;
            }
        }

        /// <summary>
        /// Only the name is wrapped in the provider's quote characters, not the schema. Schema dbo,
        /// name Orders and bracket quotes give dbo.[Orders].
        /// </summary>
        public string ToQualifiedName()
        {
            if (String.IsNullOrEmpty(Schema))
            {
                return String.Format("{0}{1}{2}", Provider.StartQuoteChar, Name, Provider.EndQuoteChar);
            }
            return String.Format("{0}.{1}{2}{3}", Schema, Provider.StartQuoteChar, Name, Provider.EndQuoteChar);
        }
    }
}
