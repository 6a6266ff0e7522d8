using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Belverel.DataSync.Engine
{
    /// <summary>
    /// Writes the changes of a <see cref="DataCompare"/> that are selected for synchronisation (Sync = true, operation
    /// enabled on the target) as one XML document: ChangeSet/Add|Update|Delete/Item/Column.
    /// </summary>
    public class DataCompareChangeSetOuvviXmlSerializer
    {
        private readonly DataCompare _dataCompare;

        public DataCompareChangeSetOuvviXmlSerializer(DataCompare dataCompare)
        {
            _dataCompare = dataCompare;
        }

        public void WriteXml(string path)
        {
            using (var f = File.Create(path))
            {
                WriteXml(f);
            }
        }

        public void WriteXml(Stream stream)
        {
            var writer = new XmlTextWriter(stream, new UTF8Encoding(false)) { Formatting = Formatting.Indented };

            writer.WriteStartDocument(true);
            writer.WriteStartElement("ChangeSet");
            writer.WriteAttributeString("Created", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));

            var dest = _dataCompare.DestObject;
            WriteItems(writer, "Add", dest == null || dest.EnableAdd ? _dataCompare.Missing : null, false);
            WriteItems(writer, "Update", dest == null || dest.EnableUpdate ? _dataCompare.Changed : null, true);
            WriteItems(writer, "Delete", dest == null || dest.EnableDelete ? _dataCompare.Added : null, false);

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
        }

        private static void WriteItems(XmlWriter writer, string name, List<DataCompareItem> items, bool changedColumns)
        {
            writer.WriteStartElement(name);
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (!item.Sync) continue;

                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("Key", ToXmlValue(item.Key));
                    foreach (var column in changedColumns ? item.Row : item.SourceRow)
                    {
                        writer.WriteStartElement("Column");
                        writer.WriteAttributeString("Name", column.ColumnName);
                        if (column.IsKey) writer.WriteAttributeString("Key", "true");
                        if (changedColumns)
                        {
                            writer.WriteElementString("Before", ToXmlValue(column.BeforeColumnValue));
                            writer.WriteElementString("After", ToXmlValue(column.AfterColumnValue));
                        }
                        else
                        {
                            writer.WriteString(ToXmlValue(column.BeforeColumnValue));
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        private static string ToXmlValue(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime d:
                    return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
                case byte[] b:
                    return Convert.ToBase64String(b);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
