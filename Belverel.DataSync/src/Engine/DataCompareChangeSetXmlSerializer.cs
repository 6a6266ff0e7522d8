/*
 * Writes the synchronisable differences held by a DataCompare as one XML document. The document
 * starts with an inline XSD that defines four row element kinds with identical column lists,
 * followed by one element per row. Column names pass through a DataSchemaMapping built from the
 * compare's schema and source side, then through XmlConvert.EncodeName. Rows are written in a
 * fixed order: Missing rows as RootElement, Changed rows twice (keys and before values as
 * DataChangedKey, then after values as DataSourceChanged), and Added rows as DataTargetChanged.
 * Each group depends on a DestObject flag, and only items with Sync set are written.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Belverel.DataSync.Engine
{
    public class DataCompareChangeSetXmlSerializer
    {
        /// <summary>
        /// Source of the schema, the side, the destination flags and the row lists; it is read
        /// afresh on every WriteXml call.
        /// </summary>
        private readonly DataCompare _dataCompare;

        public DataCompareChangeSetXmlSerializer(DataCompare dataCompare)
        {
            _dataCompare = dataCompare;
        }

        /// <summary>
        /// Creates or overwrites the file at path, and disposes the file stream once the stream
        /// overload returns.
        /// </summary>
        public void WriteXml(string path)
        {
            using (var f = File.Create(path))
            {
                WriteXml(f);
            }
        }

        /// <summary>
        /// The writer is flushed but never closed, so the stream stays open and belongs to the
        /// caller.
        /// </summary>
        public void WriteXml(Stream stream)
        {
            // dataName is used as the document element, the schema id and the DataSet element
            // name; rootName is used as the element name for additions.
            var dataName = "DataSync";
            var rootName = "RootElement";

            // Translates each source column to its destination name; in the row loops below, a
            // null result means the column is left out.
            var mapping = new DataSchemaMapping(_dataCompare.Schema, _dataCompare.SourceObject.Side);

            // The parameterless UTF8Encoding emits no byte order mark.
            var writer = new XmlTextWriter(stream, new UTF8Encoding());
            writer.Formatting = Formatting.Indented;

            // The true argument writes standalone="yes" in the XML declaration.
            writer.WriteStartDocument(true);

            //Start RootElement
            writer.WriteStartElement(dataName);

            // Start Data
            writer.WriteStartElement("xs:schema");

            writer.WriteAttributeString("id", dataName);
            writer.WriteAttributeString("targetNamespace", string.Empty);
            // The xs and msdata prefixes used by the element and attribute names below are
            // declared here as plain attributes.
            writer.WriteAttributeString("xmlns:xs", "http://www.w3.org/2001/XMLSchema");
            writer.WriteAttributeString("xmlns:msdata", "urn:schemas-microsoft-com:xml-msdata");

            // Start Data definitions
            //Root Element
            writer.WriteStartElement("xs:element");
            writer.WriteAttributeString("name", dataName);
            // msdata:IsDataSet and UseCurrentLocale are the ADO.NET DataSet schema markers, so
            // DataSet-style readers treat this element as the dataset.
            writer.WriteAttributeString("msdata:IsDataSet", "true");
            writer.WriteAttributeString("msdata:UseCurrentLocale", "true");

            //complexType
            writer.WriteStartElement("xs:complexType");

            //choice
            writer.WriteStartElement("xs:choice");
            // A repeating choice lets the four row kinds appear any number of times, in any order,
            // under the document element.
            writer.WriteAttributeString("minOccurs", "0");
            writer.WriteAttributeString("maxOccurs", "unbounded");

            //Target Node
            writer.WriteStartElement("xs:element");
            writer.WriteAttributeString("name", rootName);

            //ComplexType
            writer.WriteStartElement("xs:complexType");
            writer.WriteStartElement("xs:all");

            // Each schema map entry becomes an optional child of RootElement; the three blocks
            // that follow repeat this loop, so all four row kinds declare the same columns.
            foreach (var schemaItem in _dataCompare.Schema.Map)
            {
                writer.WriteStartElement("xs:element");
                writer.WriteAttributeString("name", XmlConvert.EncodeName(mapping.MapColumnToDestination(schemaItem)));

                var typeInfo = MapSchemaType(schemaItem.DataType);

                // MapSchemaType is non-null only for string[], int[], Guid and DateTimeOffset; for
                // those, the CLR type name is written in addition to the XSD type.
                if (typeInfo != null)
                {
                    writer.WriteAttributeString("msdata:DataType", typeInfo);
                }

                writer.WriteAttributeString("msdata:SchemaType", MapXsdType(schemaItem.DataType));
                // Columns are optional because WriteColumnAndValue writes nothing for a null
                // value, and the row loops skip unmapped columns.
                writer.WriteAttributeString("minOccurs", "0");
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement(); //xs:element

            // Declares the element that carries the key and before values of updated rows.
            writer.WriteStartElement("xs:element");
            writer.WriteAttributeString("name", XmlConvert.EncodeName("DataChangedKey"));

            writer.WriteStartElement("xs:complexType");
            writer.WriteStartElement("xs:all");

            foreach (var schemaItem in _dataCompare.Schema.Map)
            {
                writer.WriteStartElement("xs:element");
                writer.WriteAttributeString("name", XmlConvert.EncodeName(mapping.MapColumnToDestination(schemaItem)));

                var typeInfo = MapSchemaType(schemaItem.DataType);

                if (typeInfo != null)
                {
                    writer.WriteAttributeString("msdata:DataType", typeInfo);
                }

                writer.WriteAttributeString("msdata:SchemaType", MapXsdType(schemaItem.DataType));
                writer.WriteAttributeString("minOccurs", "0");
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement(); //xs:element

            // Declares the element that carries the after values of updated rows.
            writer.WriteStartElement("xs:element");
            writer.WriteAttributeString("name", XmlConvert.EncodeName("DataSourceChanged"));

            writer.WriteStartElement("xs:complexType");
            writer.WriteStartElement("xs:all");

            foreach (var schemaItem in _dataCompare.Schema.Map)
            {
                writer.WriteStartElement("xs:element");
                writer.WriteAttributeString("name", XmlConvert.EncodeName(mapping.MapColumnToDestination(schemaItem)));

                var typeInfo = MapSchemaType(schemaItem.DataType);

                if (typeInfo != null)
                {
                    writer.WriteAttributeString("msdata:DataType", typeInfo);
                }

                writer.WriteAttributeString("msdata:SchemaType", MapXsdType(schemaItem.DataType));
                writer.WriteAttributeString("minOccurs", "0");
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement(); //xs:element

            writer.WriteStartElement("xs:element");
            // The literal has only letters, so encoding it would not change it.
            writer.WriteAttributeString("name", "DataTargetChanged");

            writer.WriteStartElement("xs:complexType");
            writer.WriteStartElement("xs:all");

            foreach (var schemaItem in _dataCompare.Schema.Map)
            {
                writer.WriteStartElement("xs:element");
                writer.WriteAttributeString("name", XmlConvert.EncodeName(mapping.MapColumnToDestination(schemaItem)));

                var typeInfo = MapSchemaType(schemaItem.DataType);

                if (typeInfo != null)
                {
                    writer.WriteAttributeString("msdata:DataType", typeInfo);
                }

                writer.WriteAttributeString("msdata:SchemaType", MapXsdType(schemaItem.DataType));
                writer.WriteAttributeString("minOccurs", "0");
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement(); //xs:element

            // End Data Definitions

            writer.WriteEndElement(); //xs:choice
            writer.WriteEndElement(); //xs:complexType

            writer.WriteEndElement(); //xs:element

            // End Data

            writer.WriteEndElement(); //xs:schema

            // Additions: every synced Missing item becomes one RootElement, filled with the before
            // values of its SourceRow.
            if (_dataCompare.DestObject.EnableAdd)
            {
                //Additions
                foreach (var additions in _dataCompare.Missing)
                {
                    if (!additions.Sync)
                        continue;

                    writer.WriteStartElement(rootName);

                    foreach (DataCompareColumnItem col in additions.SourceRow)
                    {
                        string columnName = mapping.MapColumnToDestination(col);

                        // Columns with no destination name are dropped from the row, although they
                        // still appear in the schema.
                        if (columnName == null)
                            continue;

                        WriteColumnAndValue(writer, columnName, col.BeforeColumnValue);
                    }
                    writer.WriteEndElement();

                }
            }

            // Updates are written as two passes over Changed. Both passes skip the same unsynced
            // items in the same order, so the nth DataChangedKey and the nth DataSourceChanged
            // describe the same item.
            if (_dataCompare.DestObject.EnableUpdate)
            {
                //Before
                foreach (DataCompareItem changed in _dataCompare.Changed)
                {
                    if (!changed.Sync)
                        continue;

                    writer.WriteStartElement(XmlConvert.EncodeName("DataChangedKey"));

                    foreach (DataCompareColumnItem col in changed.SourceRow)
                    {
                        string columnName = mapping.MapColumnToDestination(col);

                        if (columnName == null)
                            continue;

                        // For key columns the before value comes from Row in preference to
                        // SourceRow. For example, if Row holds key Id with before value 5 and
                        // SourceRow's Id has before value 7, the element gets 5. Non-key columns
                        // fall back to SourceRow.
                        DataCompareColumnItem dcc = changed.Row.Find(c => c.IsKey && c.ColumnName == col.ColumnName);

                        if (dcc != null)
                            WriteColumnAndValue(writer, columnName, dcc.BeforeColumnValue);
                        else
                            WriteColumnAndValue(writer, columnName, col.BeforeColumnValue);
                    }

                    writer.WriteEndElement();
                }

                //After
                foreach (DataCompareItem changed in _dataCompare.Changed)
                {
                    if (!changed.Sync)
                        continue;

                    writer.WriteStartElement(XmlConvert.EncodeName("DataSourceChanged"));

                    foreach (DataCompareColumnItem col in changed.SourceRow)
                    {
                        string columnName = mapping.MapColumnToDestination(col);

                        if (columnName == null)
                            continue;

                        // Unlike the key pass, this lookup matches any Row column with the same
                        // name, whether or not it is a key, and takes its after value.
                        DataCompareColumnItem dcc = changed.Row.Find(c => c.ColumnName == col.ColumnName);

                        if (dcc != null)
                            WriteColumnAndValue(writer, columnName, dcc.AfterColumnValue);
                        else
                            WriteColumnAndValue(writer, columnName, col.AfterColumnValue);
                    }

                    writer.WriteEndElement();
                }
            }

            // Deletions: every synced Added item becomes one DataTargetChanged, filled with the
            // before values of its SourceRow.
            if (_dataCompare.DestObject.EnableDelete)
            {
                //Delete
                foreach (var additions in _dataCompare.Added)
                {
                    if (!additions.Sync)
                        continue;

                    writer.WriteStartElement("DataTargetChanged");

                    foreach (DataCompareColumnItem col in additions.SourceRow)
                    {
                        string columnName = mapping.MapColumnToDestination(col);
                        if (columnName != null)
                        {
                            WriteColumnAndValue(writer, columnName, col.BeforeColumnValue);
                        }
                    }

                    writer.WriteEndElement();
                }
            }

            // Closes the DataSync document element opened before the schema.
            writer.WriteEndElement(); //</RootElement>
            writer.WriteEndDocument();

            // Flush is needed because the writer is never closed, so buffered output would
            // otherwise not reach the stream.
            writer.Flush();
        }

        #region xml.Serialzer

        /// <summary>
        /// Chooses the XSD type by the type's full name, so type must not be null. Types that are
        /// not listed, including nullable wrappers and Belverel.DataSync.Date, fall back to
        /// xs:string. DateTimeOffset and the two array types get xs:anyType, and their real type
        /// goes into msdata:DataType.
        /// </summary>
        static string MapXsdType(Type type)
        {
            switch (type.FullName)
            {
                case "System.Boolean":
                    return "xs:boolean";
                case "System.Byte":
                    return "xs:unsignedByte";
                case "System.Byte[]":
                    return "xs:base64Binary";
                case "System.Int16":
                    return "xs:short";
                case "System.Int32":
                    return "xs:int";
                case "System.Int64":
                    return "xs:long";
                case "System.DateTime":
                    return "xs:dateTime";
                case "System.DateTimeOffset":
                case "System.String[]":
                case "System.Int32[]":
                    return "xs:anyType";
                case "System.Single":
                    return "xs:float";
                case "System.Double":
                    return "xs:double";
                case "System.Decimal":
                    return "xs:decimal";
                case "System.String":
                case "System.Guid":
                    return "xs:string";
                default:
                    return "xs:string";
            }
        }

        /// <summary>
        /// Returns the assembly-qualified name only for the four types that xs:anyType or xs:string
        /// cannot restore; a null result makes the caller omit the attribute.
        /// </summary>
        static string MapSchemaType(Type type)
        {
            switch (type.FullName)
            {
                case "System.String[]":
                    return typeof(string[]).AssemblyQualifiedName;
                case "System.Int32[]":
                    return typeof(int[]).AssemblyQualifiedName;
                case "System.Guid":
                    return typeof(Guid).AssemblyQualifiedName;
                case "System.DateTimeOffset":
                    return typeof(DateTimeOffset).AssemblyQualifiedName;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A null value writes no element at all. Switching on the length of the full name narrows
        /// the string comparisons. For example, "System.Decimal" has 14 characters, so it reaches
        /// case 14 and matches on its second comparison.
        /// </summary>
        private static void WriteColumnAndValue(XmlWriter writer, string columnName, object value)
        {
            if (value == null)
                return;

            // Uses the runtime type of the value, not the column's declared type, so a boxed value
            // is formatted by what it actually is.
            var columnTypeInfo = value.GetType().FullName;

            if (columnTypeInfo != null)
            {
                switch (columnTypeInfo.Length)
                {
                    case 15:
                        if (columnTypeInfo == "System.String[]")
                        {
                            writer.WriteStartElement(XmlConvert.EncodeName(columnName));
                            // Array values are written as child elements named string or int, with
                            // the XSD and XSI namespace prefixes declared on the column element.
                            writer.WriteAttributeString("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                            writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                            foreach (var v in (string[])value)
                            {
                                writer.WriteElementString("string", v);
                            }
                            writer.WriteEndElement();
                            return;
                        }
                        if (columnTypeInfo == "System.DateTime")
                        {
                            // Keeps millisecond precision only, and writes neither Kind nor
                            // offset. For example, 12:00:00.1234567 is written as 12:00:00.123.
                            writer.WriteElementString(XmlConvert.EncodeName(columnName), ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
                            return;
                        }
                        break;
                    case 14:
                        if (columnTypeInfo == "System.Boolean")
                        {
                            // Writes lowercase true and false, as xs:boolean requires, instead of
                            // Boolean.ToString's "True".
                            writer.WriteElementString(XmlConvert.EncodeName(columnName), ((Boolean)value) ? "true" : "false");
                            return;
                        }
                        if (columnTypeInfo == "System.Decimal")
                        {
                            // The invariant culture keeps the decimal separator as '.' whatever
                            // the current culture is.
                            writer.WriteElementString(XmlConvert.EncodeName(columnName), ((Decimal)value).ToString(CultureInfo.InvariantCulture));
                            return;
                        }
                        if (columnTypeInfo == "System.Int32[]")
                        {
                            writer.WriteStartElement(XmlConvert.EncodeName(columnName));
                            writer.WriteAttributeString("xmlns:xsd", "http://www.w3.org/2001/XMLSchema");
                            writer.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                            foreach (var v in (int[])value)
                            {
                                writer.WriteElementString("int", v.ToString(CultureInfo.InvariantCulture));
                            }
                            writer.WriteEndElement();
                            return;
                        }
                        break;
                    case 13:
                        if (columnTypeInfo == "System.Byte[]")
                        {
                            // Base64 text matches the xs:base64Binary type that MapXsdType gives
                            // byte arrays.
                            writer.WriteElementString(XmlConvert.EncodeName(columnName), Convert.ToBase64String((byte[])value));
                            return;
                        }
                        if (columnTypeInfo == "System.Double")
                        {
                            writer.WriteElementString(XmlConvert.EncodeName(columnName), ((Double)value).ToString(CultureInfo.InvariantCulture));
                            return;
                        }
                        if (columnTypeInfo == "System.Single")
                        {
                            writer.WriteElementString(XmlConvert.EncodeName(columnName), ((Single)value).ToString(CultureInfo.InvariantCulture));
                            return;
                        }
                        break;
                    case 21:
                        if (columnTypeInfo == "System.DateTimeOffset")
                        {
                            // The offset is written after the time, so two values that differ only
                            // in offset write different text.
                            writer.WriteElementString(XmlConvert.EncodeName(columnName), ((DateTimeOffset)value).ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture));
                            return;
                        }
                        break;
                    case 22:
                        if (columnTypeInfo == "Belverel.DataSync.Date")
                        {
                            // Writes the date only, with no time part.
                            writer.WriteElementString(XmlConvert.EncodeName(columnName), ((Date)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                            return;
                        }
                        break;
                }
            }

            // Every other type, such as Int32, Int64, Guid or String, uses its parameterless
            // ToString, so the current culture applies wherever that type's ToString is culture
            // sensitive.
            writer.WriteElementString(XmlConvert.EncodeName(columnName), value.ToString());
        }

        #endregion
    }
}
