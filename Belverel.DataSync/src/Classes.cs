using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Newtonsoft.Json;
using System.Collections;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync
{
    /// <summary>
    /// Settings used when comparing data values.
    /// </summary>
    public class DataCompareSettings
    {
        public int DecimalCompareScale { get; set; }

        public int DoubleCompareScale { get; set; }

        public DateTimeCompareMode DateTimeCompareMode { get; set; }

        public bool IgnoreInvalidXmlChars { get; set; }

        public bool IgnoreWhiteSpace { get; set; }

        public bool IgnoreCase { get; set; }
        
        public bool EmptyStringAndNullAreEqual { get; set; }

        public DuplicateKeyMode DuplicateKeyMode { get; set; }

        /// <summary>
        /// Returns a new instance on each call, so callers can change it without affecting others;
        /// EmptyStringAndNullAreEqual stays false.
        /// </summary>
        public static DataCompareSettings Default
        {
            get
            {
                return new DataCompareSettings
                {
                    DateTimeCompareMode = DateTimeCompareMode.Default,
                    DecimalCompareScale = 12,
                    DoubleCompareScale = 6,
                    IgnoreWhiteSpace = true,
                    IgnoreInvalidXmlChars = false,
                    IgnoreCase = true,
                    DuplicateKeyMode = DuplicateKeyMode.IncludeFirst
                };
            }
        }

        #region DataSyncParameters

        /// <summary>
        /// DateTimeCompareMode is not included in this text.
        /// </summary>
        public override string ToString()
        {
            return String.Format("DecimalCompareScale={0},DoubleCompareScale={1},IgnoreInvalidXmlChars={2},IgnoreWhiteSpace={3},IgnoreCase={4},EmptyStringAndNullAreEqual={5},DuplicateKeyMode={6}",
                DecimalCompareScale, DoubleCompareScale, IgnoreInvalidXmlChars, IgnoreWhiteSpace, IgnoreCase, EmptyStringAndNullAreEqual, DuplicateKeyMode);
        }
        #endregion
    }

    /// <summary>
    /// A calculated column in the Data Source.
    /// </summary>
    public class DataCalculatedColumn
    {
        /// <summary>
        /// Gets or sets the Name of the column in the DataSource.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the DataType of the column in the DataSource.
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Gets or sets the Expression used to calculate the column.
        /// </summary>
        public string Expression { get; set; }
    }

    /// <summary>
    /// Source of data for use as a lookup e.g. Enum Values
    /// </summary>
    public class DataLookupSource
    {
        /// <summary>
        /// Config keys are matched case-insensitively.
        /// </summary>
        public DataLookupSource()
        {
            Config = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        }

        public String Name { get; set; }

        public Dictionary<String, String> Config { get; set; }
    }

    public class DataLookup
    {
        public DataLookup()
        {
            this.Columns = new List<DataLookupColumn>();
        }
        /// <summary>
        /// Name of this lookup
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// The DataSource to lookup against.
        /// </summary>
        public IDataSourceReader DataSource { get; set; }

        /// <summary>
        /// The From Column to lookup
        /// </summary>
        public string FromColumn { get; set; }

        /// <summary>
        /// The From Column Display Name e.g. "Name, Value etc"
        /// </summary>
        public string FromColumnDisplayName { get; set; }

        /// <summary>
        /// The To Column name
        /// </summary>
        public string ToColumn { get; set; }

        public string ToColumnDisplayName { get; set; }

        /// <summary>
        /// The Data Type of the column
        /// </summary>
        public Type DataType { get; set; }

        public ICollection<DataLookupColumn> Columns { get; set; }
    }

    public class DataLookupColumn
    {
        /// <summary>
        /// Gets or sets a value indicating whether to allow nulls.
        /// </summary>
        public bool AllowNull { get; set; }

        /// <summary>
        /// Optional DataType for this Column
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this column should be unique.
        /// </summary>
        public bool Unique { get; set; }

        /// <summary>
        /// The Max Length in Characters of this Column.
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// The Name of the target column when mapped.
        /// LookupCompany.Code
        /// LookupUser.Email etc
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The Name of the The Lookup
        /// </summary>
        public string LookupName { get; set; }

        /// <summary>
        /// The Name of the source column in the lookup
        /// </summary>
        public string LookupColumnName { get; set; }

        /// <summary>
        /// The Display Name of the source column in the lookup
        /// </summary>
        public string LookupColumnDisplayName { get; set; }

        /// <summary>
        /// A Length of -1 marks no length limit.
        /// </summary>
        public DataLookupColumn()
        {
            Unique = false;
            AllowNull = false;
            Length = -1;
        }

        public DataLookupColumn(string lookupName, string lookupColumnName, string lookupColumnDisplayName, bool unique, bool allowNull, int length)
        {
            LookupName = lookupName;
            LookupColumnName = lookupColumnName;
            // When no display name is given, the column name is used, so Name is always
            // "lookup.display", for example "LookupCompany.Code".
            LookupColumnDisplayName = lookupColumnDisplayName ?? LookupColumnName;
            Name = String.Format("{0}.{1}", lookupName, LookupColumnDisplayName);
            Unique = unique;
            AllowNull = allowNull;
            Length = length;
        }

        /// <summary>
        /// Marks the schema item as a lookup so it carries the lookup name and column through
        /// mapping.
        /// </summary>
        public DataSchemaItem ToDataSchemaItem()
        {
            return new DataSchemaItem
            {
                ColumnName = Name,
                ColumnNameA = Name,
                ColumnDisplayNameA = Name,
                DataType = DataType,
                AllowNull = AllowNull,
                Unique = Unique,
                Length = Length,
                Lookup = true,
                LookupName = LookupName,
                LookupColumnName = LookupColumnName
            };
        }
    }

    /// <summary>
    /// Base for sources that are only read: add, update and delete are switched off.
    /// </summary>
    public abstract class DataReadOnlyReaderProviderBase : DataReaderProviderBase
    {
        protected DataReadOnlyReaderProviderBase()
        {
            EnableAdd = false;
            EnableUpdate = false;
            EnableDelete = false;
        }

        /// <summary>
        /// Returns a writer that shares this reader's schema map but is a
        /// NullWriterDataSourceProvider, so writes go there instead of to the source.
        /// </summary>
        public override IDataSourceWriter GetWriter()
        {
            return new NullWriterDataSourceProvider
            {
                SchemaMap = SchemaMap
            };
        }
    }
}
