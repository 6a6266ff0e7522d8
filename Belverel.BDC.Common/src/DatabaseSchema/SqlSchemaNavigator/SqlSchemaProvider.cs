/*
 * Base class that reads database schema through ADO.NET schema collections and leaves the
 * connection-specific work to subclasses: restricted GetSchema calls, the database name, copying,
 * columns and data types. The table, view, procedure and parameter loaders first check
 * ProviderCollection, the list of collection names a subclass fills, so an unsupported collection
 * yields an empty list instead of a query. Quote characters and the parameter marker are loaded
 * lazily by LoadDatabaseConfig, guarded by the shared _init flag, which those getters and the
 * table, view and procedure loaders all trigger. Data types are looked up by provider id or base
 * type name in the DataTypes list.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public abstract class SqlSchemaProvider : ISqlSchemaProvider
    {

        /// <summary>
        /// Defaults used until LoadDatabaseConfig replaces them; _init records that the config has
        /// been loaded, and subclass overrides of LoadDatabaseConfig set it as well.
        /// </summary>
        private string _parameterMarkerFormat = "?";
        private string _startQuoteChar = "\"";
        private string _endQuoteChar = "\"";
        protected bool _init;

        /// <summary>
        /// Matches the leading run of word characters in a type name, so "varchar(50)" is looked up
        /// as "varchar".
        /// </summary>
        private readonly Regex _dataTypeNamePattern = new Regex(@"\w+", RegexOptions.Compiled | RegexOptions.Singleline);
        private string _connectionString;
        private string _schema;

        protected List<string> _providerCollection;
        protected List<SqlDataType> _dataTypes;

        public List<SqlDataType> DataTypes
        {
            get
            {
                // LoadDataTypes runs on every read of this property, so an implementation that
                // doesn't check for an existing list rebuilds it each time.
                this.LoadDataTypes();

                return _dataTypes;
            }
            set { _dataTypes = value; }
        }

        protected abstract void LoadDataTypes();

        public List<string> ProviderCollection
        {
            get { return _providerCollection; }
            set { _providerCollection = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public string ParameterMarker
        {
            get
            {
                if (!_init)
                    this.LoadDatabaseConfig();

                return _parameterMarkerFormat;
            }
            // Setting a value doesn't set _init, so a later read can still run LoadDatabaseConfig
            // and overwrite what was set; the same holds for both quote-char setters.
            set { _parameterMarkerFormat = value; }
        }

        public string StartQuoteChar
        {
            get
            {
                if (!_init)
                    this.LoadDatabaseConfig();

                return _startQuoteChar;
            }
            set { _startQuoteChar = value; }
        }

        public string EndQuoteChar
        {
            get
            {
                if (!_init)
                    this.LoadDatabaseConfig();

                return _endQuoteChar;
            }
            set { _endQuoteChar = value; }
        }


        #region SqlSchemaProvider methods (the ISqlSchemaProvider interface)

        public virtual bool ProviderSupports(string collectionName)
        {
            // ProviderCollection must already be filled, as the SqlClient constructor does; the
            // collection name match is exact and case-sensitive.
            return ProviderCollection.Exists(delegate(string p) { return p == collectionName; });
        }

        public DataTable GetSchema(string collectionName)
        {
            // A null restriction array asks for the whole collection without filtering.
            return this.GetSchema(collectionName, null);
        }

        public abstract DataTable GetSchema(string collectionName, string[] restriction);

        public abstract string GetDatabaseName();

        public abstract ISqlSchemaProvider Copy(string connectionString, string schema);

        public abstract List<SqlColumn> LoadColumns(SqlTable table);

        public abstract List<SqlColumn> LoadColumns(SqlView view);

        public abstract DataTable GetSchemaDataTable(string sqlCmd);

        public SqlDataType GetSqlDataType(int id)
        {
            // An id not in the list falls back to DataTypes[0]; the SqlClient provider puts its
            // UNKNOWN entry there, so any unrecognized id maps to UNKNOWN. The list is scanned
            // twice, once by Exists and once by Find.
            if (this.DataTypes.Exists(delegate(SqlDataType dt) { return dt.Id == id; }))
            {
                return this.DataTypes.Find(delegate(SqlDataType dt) { return dt.Id == id; });
            }
            else
            {
                return this.DataTypes[0];
            }
        }

        public SqlDataType GetSqlDataType(string name)
        {
            // Only the first run of word characters is compared, e.g. "decimal(18,2)" matches
            // BaseName "decimal"; the comparison is case-sensitive and Find returns null when no
            // entry matches. A name with no word characters is compared whole.
            Match m = this._dataTypeNamePattern.Match(name);
            if (m.Success)
            {
                return DataTypes.Find(delegate(SqlDataType dt)
                {
                    return dt.BaseName == m.Result("$0");
                });
            }
            else
            {
                return DataTypes.Find(delegate(SqlDataType dt)
                {
                    return dt.BaseName == name;
                });
            }
        }

        public SqlDataType GetSqlDataType(object id)
        {
            // Strings go to the name lookup and anything else goes to the id lookup; a DBNull or
            // other value that Convert.ToInt32 can't convert throws there.
            if (id.GetType() == typeof(string))
            {
                return this.GetSqlDataType(id.ToString());
            }
            else
            {
                return this.GetSqlDataType(Convert.ToInt32(id, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public virtual void LoadDatabaseConfig()
        {
            // Get information about the database management system
            // This information is useful for generating commands against the database
            if (this.ProviderSupports("DataSourceInformation"))
            {
                DataTable dt = this.GetSchema("DataSourceInformation");

                // Only a single-row result is used; otherwise the current values stay, but _init
                // is still set below, so the lookup isn't repeated.
                if (dt.Rows.Count == 1)
                {
                    // '?' is default for OLEDB, 'Jet', 'ODBC'
                    this.ParameterMarker = dt.Rows[0]["ParameterMarkerFormat"].ToString();

                    string quotedId = dt.Rows[0]["QuotedIdentifierPattern"].ToString();

                    // Derive the quote chars from the quotedIdentifierPattern
                    if (!string.IsNullOrEmpty(quotedId)
                        && !(quotedId.StartsWith("(", StringComparison.Ordinal) && quotedId.EndsWith(")", StringComparison.Ordinal)))
                    {
                        // The first and last characters of the pattern are taken as the opening
                        // and closing quote. A pattern wrapped in parentheses is a regular
                        // expression, so the current quote chars stay.
                        this.StartQuoteChar = quotedId.Substring(0, 1);
                        this.EndQuoteChar = quotedId.Substring(quotedId.Length - 1, 1);
                    }
                }
            }

            _init = true;
        }

        public virtual List<SqlDatabase> LoadDatabases()
        {
            List<SqlDatabase> databases = new List<SqlDatabase>();

            // Get the current database
            string dbName = this.GetDatabaseName();

            // An empty name falls back to "Database". The one returned database gets its provider
            // from Copy rather than this instance.
            if (string.IsNullOrEmpty(dbName)) dbName = "Database";

            databases.Add(new SqlDatabase(dbName, this.Copy(this.ConnectionString, this.Schema)));

            return databases;
        }

        public virtual SqlList<SqlTable> LoadTables(SqlDatabase database)
        {
            if (!_init) this.LoadDatabaseConfig();

            SqlList<SqlTable> tables = new SqlList<SqlTable>();

            // Get the list of tables in the current database
            if (this.ProviderSupports("Tables"))
            {
                // The restriction array is {catalog, schema}; a null entry leaves that level
                // unfiltered, so a null Schema lists the tables of every schema.
                DataTable dt = this.GetSchema("Tables", new string[] { null, Schema });
                SqlColumnHelper dtColumns = new SqlColumnHelper(dt.Columns);

                // Sort the table case-insensitive
                dt.DefaultView.Sort = string.Format("{0} ASC", dtColumns.TableName);

                foreach (DataRowView row in dt.DefaultView)
                {
                    // Three spellings of a base table are accepted after upper-casing; any other
                    // type, such as VIEW, falls through the switch and is skipped.
                    switch (row[dtColumns.TableType].ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        case "USER":
                        case "TABLE":
                        case "BASE TABLE":
                            // GetStringVal maps DBNull, and any value that isn't a string, to
                            // null.
                            tables.Add(new SqlTable(this,
                                this.GetStringVal(row[dtColumns.Catalog]),
                                this.GetStringVal(row[dtColumns.Schema]),
                                this.GetStringVal(row[dtColumns.TableName])));
                            break;
                    }
                }
            }

            return tables;
        }


        public virtual SqlList<SqlView> LoadViews(SqlDatabase database)
        {
            if (!_init) this.LoadDatabaseConfig();

            SqlList<SqlView> views = new SqlList<SqlView>();

            // Get the list of views in the current database
            if (this.ProviderSupports("Views"))
            {
                // With no Schema the restriction filters nothing, so the unfiltered collection is
                // asked for: MySqlConnector refuses any restriction on "Views".
                DataTable dt = Schema == null ? GetSchema("Views") : GetSchema("Views", new string[] { null, Schema });
                SqlColumnHelper dtColumns = new SqlColumnHelper(dt.Columns);

                // Sort the views case-insensitive
                dt.DefaultView.Sort = string.Format("{0} ASC", dtColumns.TableName);

                foreach (DataRowView row in dt.DefaultView)
                {
                    // This branch uses ToString, so a DBNull catalog or schema becomes an empty
                    // string, unlike the null that GetStringVal gives in the other loaders.
                    views.Add(new SqlView(this, row[dtColumns.Catalog].ToString(), row[dtColumns.Schema].ToString(), row[dtColumns.ViewName].ToString()));
                }
            }
            else if (this.ProviderSupports("Tables"))
            {
                DataTable dt = GetSchema("Tables", new string[] { null, Schema });
                SqlColumnHelper dtColumns = new SqlColumnHelper(dt.Columns);

                // Tables collection contains the View collection, so
                // load the Tables collection and filter for views
                dt.DefaultView.Sort = string.Format("{0} ASC", dtColumns.TableName);

                foreach (DataRowView row in dt.DefaultView)
                {
                    // Only rows typed VIEW are kept from the Tables collection.
                    switch (row[dtColumns.TableType].ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        case "VIEW":
                            views.Add(new SqlView(this,
                                this.GetStringVal(row[dtColumns.Catalog]),
                                this.GetStringVal(row[dtColumns.Schema]),
                                this.GetStringVal(row[dtColumns.TableName])));
                            break;
                    }
                }
            }

            return views;
        }

        public virtual SqlList<SqlProcedure> LoadProcedures(SqlDatabase database)
        {
            if (!_init) this.LoadDatabaseConfig();

            SqlList<SqlProcedure> procedures = new SqlList<SqlProcedure>();

            // Get list of procs
            if (this.ProviderSupports("Procedures"))
            {
                // Same {catalog, schema} restriction as the table lookup; a null Schema lists
                // procedures of every schema.
                DataTable dt = this.GetSchema("Procedures", new string[] { null, Schema });
                SqlColumnHelper dtColumns = new SqlColumnHelper(dt.Columns);

                // Sorted case-insensitive
                dt.DefaultView.Sort = string.Format("{0} ASC", dtColumns.ProcedureName);

                foreach (DataRowView row in dt.DefaultView)
                {
                    procedures.Add(new SqlProcedure(this,
                        this.GetStringVal(row[dtColumns.Catalog]),
                        this.GetStringVal(row[dtColumns.Schema]),
                        this.GetStringVal(row[dtColumns.ProcedureName])));
                }
            }

            return procedures;
        }

        /// <summary>
        /// Unlike the table, view and procedure loaders, this one doesn't call LoadDatabaseConfig
        /// first.
        /// </summary>
        public virtual List<SqlParameter> LoadParameters(SqlProcedure procedure)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (this.ProviderSupports("ProcedureParameters"))
            {

                // The restriction array is {catalog, schema, procedure name}, so only this
                // procedure's parameters come back, sorted below by ordinal position.
                DataTable dt = this.GetSchema("ProcedureParameters", new string[] { null, procedure.Schema, procedure.Name });
                SqlColumnHelper dtColumns = new SqlColumnHelper(dt.Columns);
                dt.DefaultView.Sort = string.Format("{0} ASC", dtColumns.OrdinalPosition);

                foreach (DataRowView row in dt.DefaultView)
                {
                    SqlParameter param = new SqlParameter();
                    row[dtColumns.ColumnName].ToString();
                    param.Name = row[dtColumns.ColumnName].ToString();

                    param.DataType = this.GetSqlDataType(row[dtColumns.DataType]);

                    if (dtColumns.ParameterType != null)
                    {
                        param.ParameterType = Convert.ToInt32(row[dtColumns.ParameterType], System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Only parameters whose type value is below 4 are kept; when no parameter-type
                    // column was found, ParameterType stays 0 and every parameter passes.
                    if (param.ParameterType < 4)
                    {
                        parameters.Add(param);
                    }
                }
            }
            
            return parameters;
        }

        #endregion

        #region Utility methods

        /// <summary>
        /// Compares the trimmed text with fixed true and false lists ignoring case, e.g. " y "
        /// gives true and "2" or "" gives false; anything else goes through Convert.ToBoolean and
        /// yields false if that throws. A null value throws at Trim before any list is checked.
        /// </summary>
        protected virtual bool ToBoolean(string value)
        {
            string[] trueVals = new string[] { "Yes", "Y", "True", "1" };
            string[] falseVals = new string[] { "No", "N", "False", "0", "2", "" };

            foreach (string trueVal in trueVals)
            {
                if (trueVal.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            foreach (string falseVal in falseVals)
            {
                if (falseVal.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            try
            {
                return Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return false;
            }
        }

        protected string GetStringVal(object value)
        {
            // The as cast yields null for anything that isn't a string, so DBNull and non-string
            // values both come back as null.
            return value == DBNull.Value ? null : value as string;
        }

        public virtual string GetServerName()
        {
            // The base returns an empty string; the SqlClient provider overrides this by parsing
            // the connection string.
            return String.Empty;
        }

        #endregion
    }
}
