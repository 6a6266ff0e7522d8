/*
 * Builds, from one schema DataTable's column collection, a lookup from fixed concepts such as
 * catalog, schema, table name or data type to the header that table actually uses. The constructor
 * walks the columns once, upper-cases each header invariantly and matches it against groups of
 * synonymous names, storing the header text in the matching property. SqlSchemaProvider creates
 * one per fetched schema table, then uses these properties as DataView sort keys and as indexers
 * into each DataRowView. The properties hold header names, never row values, and their public
 * setters let a caller point one at a header the switch doesn't know.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// Maps the differing column headers of provider schema tables onto one set of names, so
    /// loaders can index rows without knowing the provider. A property stays null when no matching
    /// header appears.
    /// </summary>
    class SqlColumnHelper
    {
        /// <summary>
        /// Every field holds a header name from the schema table, not data; each is set only by the
        /// constructor's switch or a public setter.
        /// </summary>
        private string _catalog;
        private string _schema;
        private string _tableName;
        private string _tableType;
        private string _viewName;
        private string _columnName;
        private string _procedureName;
        private string _ordinalPosition;
        private string _dataType;
        private string _isNullable;
        private string _columnSize;
        private string _precision;
        private string _scale;
        private string _primaryKey;
        /// <summary>
        /// Unique and NonUnique come from different headers and are stored independently; nothing
        /// here derives one from the other.
        /// </summary>
        private string _unique;
        private string _nonUnique;
        private string _parameterType;

        /// <summary>
        /// LoadTables, LoadViews and LoadProcedures pass the value under this header, with the one
        /// under Schema, to each object they create.
        /// </summary>
        public string Catalog
        {
            get { return _catalog; }
            set { _catalog = value; }
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }
        /// <summary>
        /// Filled from TABLE_NAME or VIEW_NAME; LoadTables, LoadViews and its Tables fallback all
        /// sort rows by this header.
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public string TableType
        {
            get { return _tableType; }
            set { _tableType = value; }
        }
        
        public string ViewName
        {
            get { return _viewName; }
            set { _viewName = value; }
        }

        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }
        
        public string ProcedureName
        {
            get { return _procedureName; }
            set { _procedureName = value; }
        }

        /// <summary>
        /// LoadParameters sorts parameter rows by this header to keep declaration order.
        /// </summary>
        public string OrdinalPosition
        {
            get { return _ordinalPosition; }
            set { _ordinalPosition = value; }
        }

        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public string IsNullable
        {
            get { return _isNullable; }
            set { _isNullable = value; }
        }

        public string ColumnSize
        {
            get { return _columnSize; }
            set { _columnSize = value; }
        }

        public string Precision
        {
            get { return _precision; }
            set { _precision = value; }
        }

        public string Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public string NonUnique
        {
            get { return _nonUnique; }
            set { _nonUnique = value; }
        }

        public string Unique
        {
            get { return _unique; }
            set { _unique = value; }
        }

        public string PrimaryKey
        {
            get { return _primaryKey; }
            set { _primaryKey = value; }
        }

        public string ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }


        /// <summary>
        /// Example: headers TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE give Catalog
        /// "TABLE_CATALOG", Schema "TABLE_SCHEMA", TableName and ViewName both "TABLE_NAME",
        /// TableType "TABLE_TYPE", and every other property null. A lower-case "table_cat" still
        /// matches and is stored as "table_cat".
        /// </summary>
        public SqlColumnHelper(DataColumnCollection columns)
        {
            foreach (DataColumn dc in columns)
            {
                // Headers compare upper-cased invariantly, but the original header is stored so
                // rows can be indexed with it exactly.
                switch (dc.ColumnName.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    // When several synonyms appear in one table, the last one in column order
                    // wins.
                    case "ROUTINE_CATALOG":
                    case "TABLE_CAT":
                    case "TABLE_QUALIFIER":
                    case "PROCEDURE_CAT":
                    case "PROCEDURE_CATALOG":
                    case "PROCEDURE_QUALIFIER":
                    case "TABLE_CATALOG":
                        this.Catalog = dc.ColumnName;
                        break;
                    case "ROUTINE_SCHEMA":
                    case "TABLE_SCHEM":
                    case "TABLE_OWNER":
                    case "PROCEDURE_SCHEM":
                    case "PROCEDURE_SCHEMA":
                    case "PROCEDURE_OWNER":
                    // A bare OWNER header also counts as the schema.
                    case "OWNER":
                    case "TABLE_SCHEMA":
                        this.Schema = dc.ColumnName;
                        break;
                    // Both headers fill TableName and ViewName, so a Views table can be sorted by
                    // TableName and read by ViewName.
                    case "TABLE_NAME":
                    case "VIEW_NAME":
                        this.TableName = dc.ColumnName;
                        this.ViewName = dc.ColumnName;
                        break;
                    case "COLUMN_NAME":
                    // Sharing ColumnName lets LoadParameters read parameter names through the same
                    // property.
                    case "PARAMETER_NAME":
                        this.ColumnName = dc.ColumnName;
                        break;
                    case "ROUTINE_NAME":
                    case "PROCEDURE_NAME":
                    case "OBJECT_NAME":
                        this.ProcedureName = dc.ColumnName;
                        break;
                    case "ORDINAL_POSITION":
                        this.OrdinalPosition = dc.ColumnName;
                        break;
                    // LoadParameters hands the value under this header to GetSqlDataType(object),
                    // which looks up a string by type name and any other value by numeric id, so
                    // what the provider stores here decides which lookup runs.
                    case "DATA_TYPE":
                    case "DATATYPE":
                    case "TYPE_NAME":
                        this.DataType = dc.ColumnName;
                        break;
                    case "IS_NULLABLE":
                    case "NULLABLE":
                        this.IsNullable = dc.ColumnName;
                        break;
                    case "COLUMN_SIZE":
                    case "CHARACTER_MAXIMUM_LENGTH":
                    case "LENGTH":
                        this.ColumnSize = dc.ColumnName;
                        break;
                    case "NUMERIC_PRECISION":
                    case "PRECISION":
                        this.Precision = dc.ColumnName;
                        break;
                    case "NUMERIC_SCALE":
                    case "SCALE":
                        this.Scale = dc.ColumnName;
                        break;
                    case "TABLE_TYPE":
                    // A bare TYPE header is also treated as the table type.
                    case "TYPE":
                        // LoadTables keeps rows whose upper-cased value under this header is USER,
                        // TABLE or BASE TABLE, and the Views fallback keeps only VIEW.
                        this.TableType = dc.ColumnName;
                        break;
                    case "PRIMARY_KEY":
                    case "PRIMARYKEY":
                        this.PrimaryKey = dc.ColumnName;
                        break;
                    case "UNIQUE":
                        this.Unique = dc.ColumnName;
                        break;
                    case "NON_UNIQUE":
                        this.NonUnique = dc.ColumnName;
                        break;
                    case "PARAMETER_TYPE":
                    // COLUMN_TYPE shares ParameterType, so either header feeds the parameter-type
                    // filter.
                    case "COLUMN_TYPE":
                        // LoadParameters converts the value under this header to an int and keeps
                        // only codes below 4.
                        this.ParameterType = dc.ColumnName;
                        break;
                    // Headers not listed are ignored.
                    default:
                        break;
                }
            }
        }
    }
}
