/*
 * Writes the rows of a DataTableStore as XML: a root DataTable element, an optional inline XSD
 * that describes one Row element, then one Row element for each store row. Only the store's view
 * columns are written, in view order. Each view column's Index into store.Columns gives the
 * declared type that picks the schema types, while each cell's runtime type picks how its value is
 * written. The overloads without a flag include the schema, and the path overloads create or
 * overwrite the file and close it once the stream overload returns.
 */
namespace Belverel.DataSync
{
    using System;
    using System.Xml;
    using System.Text;
    using System.IO;

    /// <summary>
    /// DataTableStoreXmlSerializer
    /// </summary>
    public class DataTableStoreXmlSerializer
    {
        private readonly DataTableStore store;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableStoreXmlSerializer"/> class.
        /// </summary>
        /// <param name="store">The store.</param>
        public DataTableStoreXmlSerializer(DataTableStore store)
        {
            this.store = store;
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="path">The path.</param>
        public void WriteXml(string path)
        {
            WriteXml(path, true);
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="includeSchema">if set to <c>true</c> [include schema].</param>
        public void WriteXml(string path, bool includeSchema)
        {
            using (FileStream fs = File.Create(path))
            {
                WriteXml(fs, includeSchema);
            }
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void WriteXml(Stream stream)
        {
            WriteXml(stream, true);
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="includeSchema">if set to <c>true</c> [include schema].</param>
        public void WriteXml(Stream stream, bool includeSchema)
        {
            var tempRoot = "DataTable";

            // The output is UTF-8 and indented; the writer is flushed but not closed here, so the
            // stream stays open for the caller.
            var textWriter = new XmlTextWriter(stream, new UTF8Encoding()) { Formatting = Formatting.Indented };

            textWriter.WriteStartDocument(true);
            textWriter.WriteStartElement(tempRoot);

            if (includeSchema)
            {
                // The schema follows the DataSet layout: the root is declared as an element marked
                // msdata:IsDataSet whose content is any number of Row elements, each a sequence of
                // optional column elements.
                textWriter.WriteStartElement("xs:schema");
                textWriter.WriteAttributeString("id", tempRoot);
                textWriter.WriteAttributeString("xmlns:msdata", "urn:schemas-microsoft-com:xml-msdata");
                textWriter.WriteAttributeString("xmlns:xs", "http://www.w3.org/2001/XMLSchema");

                textWriter.WriteAttributeString("attributeFormDefault", "qualified");

                textWriter.WriteStartElement("xs:element");
                textWriter.WriteAttributeString("name", tempRoot);
                textWriter.WriteAttributeString("msdata:IsDataSet", "true");
                textWriter.WriteAttributeString("msdata:UseCurrentLocale", "true");

                textWriter.WriteStartElement("xs:complexType");


                textWriter.WriteStartElement("xs:choice");
                textWriter.WriteAttributeString("minOccurs", "0");
                textWriter.WriteAttributeString("maxOccurs", "unbounded");

                textWriter.WriteStartElement("xs:element");
                textWriter.WriteAttributeString("name", "Row");


                textWriter.WriteStartElement("xs:complexType");
                textWriter.WriteStartElement("xs:sequence");

                foreach (var column in store.ViewColumns)
                {
                    textWriter.WriteStartElement("xs:element");
                    // EncodeName escapes characters that are not allowed in XML names, so a column
                    // named First Name becomes the element First_x0020_Name; the row writer
                    // applies the same encoding, so the schema names and the data names match.
                    textWriter.WriteAttributeString("name", XmlConvert.EncodeName(column.ColumnName));
                    var dataTypePair = ColumnTypeToMsDataTypeMap(store.Columns[column.Index].DataType);

                    // Only array and Guid columns get an msdata:DataType attribute; for other types the map
                    // returns null and the attribute is left out.
                    if(dataTypePair != null)
                        textWriter.WriteAttributeString("msdata:DataType", dataTypePair);

                    // The xs type comes from the declared column type, not from the values; a type
                    // the map does not list, such as DateTimeOffset or TimeSpan, is declared with
                    // the string mapping.
                    textWriter.WriteAttributeString("type", ColumnTypeToXsDataTypeMap(store.Columns[column.Index].DataType));
                    // Every column element is optional because the row writer leaves out null
                    // cells entirely.
                    textWriter.WriteAttributeString("minOccurs", "0");

                    textWriter.WriteEndElement(); // xs:element
                }

                textWriter.WriteEndElement(); // xs:sequence
                textWriter.WriteEndElement(); // xs:complexType

                textWriter.WriteEndElement(); // xs:element

                textWriter.WriteEndElement(); // xs:choice

                textWriter.WriteEndElement(); // xs:complexType
                textWriter.WriteEndElement(); // xs:element

                textWriter.WriteEndElement(); // xs:schema
            }

            // Write Rows
            foreach (var row in store.Rows)
            {
                textWriter.WriteStartElement("Row");

                foreach (var column in store.ViewColumns)
                {
                    // Values are looked up by the raw column name, and only the element name is
                    // encoded. A null cell writes no element, so in the output an absent cell and
                    // a null cell look the same.
                    WriteXmlColumn(textWriter, column.ColumnName, row[column.ColumnName]);
                }

                textWriter.WriteEndElement(); // Row
            }

            textWriter.WriteEndElement(); // TempRoot
            textWriter.WriteEndDocument();

            // Flush pushes buffered output into the stream, which matters because the path
            // overload closes the file right after this returns.
            textWriter.Flush();
        }


        /// <summary>
        /// Maps a declared column type, by its FullName, to the value for the schema's type
        /// attribute. Guid shares the string mapping, and both array types share one array mapping.
        /// Any type not listed falls back to the string mapping, so this never returns null.
        /// </summary>
        private static string ColumnTypeToXsDataTypeMap(Type type)
        {
            var name = type.FullName;

            switch (name)
            {
                case "System.String":
                case "System.Guid":
                    return DataTableStoreXmlConstants.XsString;

                case "System.Double":
                    return DataTableStoreXmlConstants.XsDouble;

                case "System.Single":
                    return DataTableStoreXmlConstants.XsFloat;

                case "System.Byte[]":
                    return DataTableStoreXmlConstants.XsByteArray;

                case "System.String[]":
                case "System.Int64[]":
                    return DataTableStoreXmlConstants.XsArray;

                case "System.DateTime":
                    return DataTableStoreXmlConstants.XsDateTime;

                case "System.Boolean":
                    return DataTableStoreXmlConstants.XsBoolean;

                case "System.Decimal":
                    return DataTableStoreXmlConstants.XsDecimal;

                case "System.Int64":
                    return DataTableStoreXmlConstants.XsLong;

                case "System.Int32":
                    return DataTableStoreXmlConstants.XsInt;

                case "System.Int16":
                    return DataTableStoreXmlConstants.XsShort;

                case "System.Byte":
                    return DataTableStoreXmlConstants.XsByte;
            }

            return DataTableStoreXmlConstants.XsString;
        }

        /// <summary>
        /// Gives the extra msdata:DataType value for the three types the xs mapping alone cannot
        /// tell apart: string and long arrays, which share one xs array type, and Guid, which is
        /// declared as a string. Every other type returns null, and the schema writer then leaves
        /// the attribute out.
        /// </summary>
        private static string ColumnTypeToMsDataTypeMap(System.Type type)
        {
            var name = type.FullName;

            switch (name)
            {
                case "System.String[]":
                    return DataTableStoreXmlConstants.XsStringArray;

                case "System.Int64[]":
                    return DataTableStoreXmlConstants.XsLongArray;

                case "System.Guid":
                    return DataTableStoreXmlConstants.XsGuid;
            }

            return null;
        }

        /// <summary>
        /// Writes one cell as a child of the current Row. The form is chosen from the value's
        /// runtime type, not the column's declared type, so a value whose type differs from its
        /// column goes to whichever case matches it, or to the default. A null value writes
        /// nothing.
        /// </summary>
        private static void WriteXmlColumn(XmlWriter writer, string columnName, object value)
        {
            if (value == null)
                return;

            var type = value.GetType().FullName;

            switch (type)
            {
                // An array becomes a wrapper element holding one child per item, named string or
                // long, and an empty array writes the wrapper with no children. For example, a
                // long[] of {1, 2} in column Ids writes Ids containing two long elements with the
                // text 1 and 2.
                case "System.String[]":
                    writer.WriteStartElement(XmlConvert.EncodeName(columnName));
                    writer.WriteAttributeString("type", "http://www.w3.org/2001/XMLSchema");
                    writer.WriteAttributeString("xml:space", "preserve");

                    foreach (var v in (string[])value)
                    {
                        writer.WriteElementString("string", v);
                    }
                    writer.WriteEndElement();
                    break;
                case "System.Int64[]":
                    writer.WriteStartElement(XmlConvert.EncodeName(columnName));
                    writer.WriteAttributeString("type", "http://www.w3.org/2001/XMLSchema");
                    writer.WriteAttributeString("xml:space", "preserve");

                    foreach (var v in (long[])value)
                    {
                        writer.WriteElementString("long", v.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    writer.WriteEndElement();
                    break;

                case "System.DateTime":
                    // DateTime uses the shared row format with the invariant culture, so the
                    // output is the same on any machine.
                    writer.WriteElementString(XmlConvert.EncodeName(columnName), ((DateTime)value).ToString(DataTableStoreXmlConstants.XmlRowDateTimeFormat, System.Globalization.CultureInfo.InvariantCulture));
                    break;

                case "System.Byte[]":
                    writer.WriteElementString(XmlConvert.EncodeName(columnName), Convert.ToBase64String((byte[])value));
                    break;
                
                case "System.Boolean":
                    // Written in lower case, as XML booleans expect; bool.ToString would give True
                    // or False.
                    writer.WriteElementString(XmlConvert.EncodeName(columnName), (bool)value ? "true" : "false");
                    break;

                default:
                    // Invariant culture keeps numbers in the schema's form, with a point as the
                    // decimal separator whatever the machine's culture.
                    writer.WriteElementString(XmlConvert.EncodeName(columnName), Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
            }
        }
    }
}
