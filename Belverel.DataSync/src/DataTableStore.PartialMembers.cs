namespace Belverel.DataSync
{
    using System;

    public partial class DataTableStoreColumn
    {
        /// <summary>The column's position in the store, which is also its position in each row's values.</summary>
        public int Index { get; internal set; }

        /// <summary>Key columns are the unique columns of the store.</summary>
        public bool PrimaryKey => Unique;
    }

    public partial class DataTableStoreRow
    {
        /// <summary>
        /// Makes a row created by index only ready to read: loads its values and identifiers from the store.
        /// </summary>
        internal void RegisterRow()
        {
            EnsureLoaded();
        }
    }

    public partial class DataSchemaItem
    {
        public DataSchemaItem(string name, Type dataType, bool unique, bool ignore, bool allowNull) : this(name, dataType, unique, ignore, allowNull, -1)
        {
        }

        /// <summary>The column's position in the data source's schema.</summary>
        public int Ordinal { get; set; }
    }

    /// <summary>
    /// XML Schema type names and value formats used by <see cref="DataTableStoreXmlSerializer"/> (DataSet XML layout).
    /// </summary>
    internal static class DataTableStoreXmlConstants
    {
        internal const string XsString = "xs:string";
        internal const string XsDouble = "xs:double";
        internal const string XsFloat = "xs:float";
        internal const string XsByteArray = "xs:base64Binary";
        internal const string XsArray = "xs:anyType";
        internal const string XsDateTime = "xs:dateTime";
        internal const string XsBoolean = "xs:boolean";
        internal const string XsDecimal = "xs:decimal";
        internal const string XsLong = "xs:long";
        internal const string XsInt = "xs:int";
        internal const string XsShort = "xs:short";
        internal const string XsByte = "xs:unsignedByte";
        internal static readonly string XsStringArray = typeof(string[]).AssemblyQualifiedName;
        internal static readonly string XsLongArray = typeof(long[]).AssemblyQualifiedName;
        internal static readonly string XsGuid = typeof(Guid).AssemblyQualifiedName;
        internal const string XmlRowDateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffffffK";
    }

    internal partial class DynamicAssemblyResolver
    {
        /// <summary>Keeps a generated assembly under the source text it was compiled from.</summary>
        public static void AddAssembly(string source, System.Reflection.Assembly assembly)
        {
            lock (lockObject)
            {
                if (!string.IsNullOrEmpty(source))
                    _cache[source] = assembly;
            }
        }
    }
}
