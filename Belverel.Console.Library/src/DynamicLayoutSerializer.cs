/*
 * Converts a DynamicLayoutGroupList to and from an XML document. The DynamicLayout root holds the
 * default action fields, one DynamicLayoutGroup element per group with rows of controls and
 * optional free-form row data, and a trailing Errors list. ToXml writes the whole tree in one
 * pass; FromXml walks the document with a forward-only reader and hands each group, row, control
 * and Row subtree to its own reader method through ReadSubtree. Enum values are written as member
 * names and booleans as invariant-culture text, and are read back with case-insensitive Enum.Parse
 * and BooleanHelper.GetBoolValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Library
{
    public static class DynamicLayoutSerializer
    {
        /// <summary>
        /// Writes indented UTF-8 XML to stream and only flushes at the end; the writer is never
        /// closed, so the stream stays open and positioned after the document for the caller to
        /// rewind or dispose.
        /// </summary>
        public static void ToXml(DynamicLayoutGroupList layout, Stream stream)
        {
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("DynamicLayout");
            writer.WriteElementString("DefaultActionName", layout.DefaultActionName);
            writer.WriteElementString("DefaultActionUrl", layout.DefaultActionUrl);

            foreach (DynamicLayoutGroup group in layout)
            {
                writer.WriteStartElement("DynamicLayoutGroup");

                writer.WriteAttributeString("Name", group.Name);
                writer.WriteAttributeString("Title", group.Title);
                writer.WriteAttributeString("Description", group.Description);
                // Enums are written by name and ReadDynamicLayoutGroup parses this attribute with
                // Enum.Parse, so renaming a DynamicLayoutGroupStyle member stops previously
                // written documents from loading.
                writer.WriteAttributeString("Style", group.Style.ToString());

                foreach (DynamicLayoutRow row in group.Rows)
                {
                    writer.WriteStartElement("DynamicLayoutRow");

                    foreach (DynamicLayoutControl control in row.Controls)
                    {
                        writer.WriteStartElement("DynamicLayoutControl");

                        writer.WriteElementString("Name", control.Name);
                        writer.WriteElementString("Value", control.Value);
                        writer.WriteElementString("ControlType", control.ControlType.ToString());
                        writer.WriteElementString("DisplayName", control.DisplayName);
                        writer.WriteElementString("Description", control.Description);
                        // Booleans are written as True or False through the invariant culture, so
                        // the text doesn't depend on the current culture.
                        writer.WriteElementString("RequiredField", control.RequiredField.ToString(CultureInfo.InvariantCulture));

                        // ListValues is always emitted, empty when the control has none, so a null
                        // list and an empty list produce the same XML and both read back as an
                        // empty collection.
                        writer.WriteStartElement("ListValues");

                        if (control.ListValues != null)
                        {
                            foreach (DesignerListItem item in control.ListValues)
                            {
                                writer.WriteStartElement("ListValue");
                                writer.WriteAttributeString("Value", item.Value);
                                writer.WriteAttributeString("Text", item.Text);
                                writer.WriteEndElement();
                            }
                        }

                        writer.WriteEndElement();

                        writer.WriteElementString("ListValuesDataSourceAutoPostBack", control.ListValuesDataSourceAutoPostBack.ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("Extension", control.Extension);
                        writer.WriteElementString("ContentType", control.ContentType);
                        writer.WriteElementString("Role", control.Role);
                        writer.WriteElementString("Span", control.Span.ToString());
                        writer.WriteElementString("ShowStringBuilder", control.ShowStringBuilder.ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("ShowLabel", control.ShowLabel.ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("Visible", control.Visible.ToString(CultureInfo.InvariantCulture));
                        writer.WriteElementString("Enabled", control.Enabled.ToString(CultureInfo.InvariantCulture));
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                // RowData is written only when present. Each dictionary key becomes an element
                // name, so keys must be valid XML names or WriteElementString throws. Values are
                // written with ToString, and a null value produces an empty element.
                if (group.RowData != null)
                {
                    writer.WriteStartElement("RowData");

                    foreach (var rd in group.RowData)
                    {
                        writer.WriteStartElement("Row");

                        foreach (var key in rd.Keys)
                        {
                            writer.WriteElementString(key, rd[key]?.ToString());
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            // Errors come from layout.GetControlErrors(), and FromXml has no branch for them, so
            // they are output only.
            writer.WriteStartElement("Errors");

            foreach (DynamicLayoutError error in layout.GetControlErrors())
            {
                writer.WriteStartElement("Error");
                writer.WriteAttributeString("ControlName", error.ControlName);
                writer.WriteAttributeString("ErrorMessage", error.ErrorMessage);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
        }

        /// <summary>
        /// Wraps the string's UTF-8 bytes in a MemoryStream that is disposed once FromXml returns.
        /// </summary>
        public static DynamicLayoutGroupList FromXmlString(string xml)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                return FromXml(stream);
            }
        }

        public static DynamicLayoutGroupList FromXml(Stream stream)
        {
            DynamicLayoutGroupList list = new DynamicLayoutGroupList();

            XmlTextReader reader = new XmlTextReader(stream);
            // With no resolver, external DTDs and entities referenced by the document are not
            // fetched.
            reader.XmlResolver = null;

            try
            {
                // These are separate ifs, not else-ifs, because ReadElementContentAsString leaves
                // the reader on the node after the element. That node can itself be the next
                // element to handle when no whitespace separates them, and an else-if would let
                // the loop's Read step past it.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "DefaultActionName")
                    {
                        list.DefaultActionName = reader.ReadElementContentAsString();
                    }

                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "DefaultActionUrl")
                    {
                        list.DefaultActionUrl = reader.ReadElementContentAsString();
                    }

                    // ReadSubtree gives the group method a reader scoped to this element, starting
                    // on the DynamicLayoutGroup start tag itself, which is where the group's
                    // attributes are read.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "DynamicLayoutGroup")
                    {
                        list.Add(ReadDynamicLayoutGroup(reader.ReadSubtree()));
                    }
                }
            }
            finally
            {
                reader.Close();
            }

            return list;
        }

        private static DynamicLayoutGroup ReadDynamicLayoutGroup(XmlReader reader)
        {
            DynamicLayoutGroup group = new DynamicLayoutGroup();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "DynamicLayoutGroup")
                {
                    group.Name = reader.GetAttribute("Name");
                    group.Title = reader.GetAttribute("Title");
                    group.Description = reader.GetAttribute("Description");
                    // Style must be present and name a DynamicLayoutGroupStyle member, with case
                    // ignored; a missing attribute or an unknown name makes Enum.Parse throw and
                    // aborts the whole FromXml call.
                    group.Style = (DynamicLayoutGroupStyle)Enum.Parse(typeof(DynamicLayoutGroupStyle), reader.GetAttribute("Style"), true);
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "DynamicLayoutRow")
                {
                    group.Rows.Add(ReadDynamicLayoutRow(reader.ReadSubtree()));
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "RowData")
                {
                    group.RowData = ReadDynamicLayoutRowData(reader.ReadSubtree());
                }
            }

            return group;
        }

        private static DynamicLayoutRow ReadDynamicLayoutRow(XmlReader reader)
        {
            DynamicLayoutRow row = new DynamicLayoutRow();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "DynamicLayoutControl")
                {
                    row.Controls.Add(ReadDynamicLayoutControl(reader.ReadSubtree()));
                }
            }

            return row;
        }

        private static DynamicLayoutControl ReadDynamicLayoutControl(XmlReader reader)
        {
            DynamicLayoutControl control = new DynamicLayoutControl();
            // Starting with an empty collection means a control always reads back with a non-null
            // ListValues, even when its XML has no ListValue entries.
            control.ListValues = new DesignerListCollection();

            // The first Read lands on the DynamicLayoutControl start tag, which falls to default
            // like any container or whitespace node and advances one node. Named cases use
            // ReadElementContentAsString, which consumes the element through its end tag. Each
            // pass therefore either consumes one element or steps one node, until the subtree
            // reaches EOF.
            reader.Read();
            while (!reader.EOF)
            {
                // Dispatch is by name only, not node type, so an end tag such as the closing
                // ListValues also lands in default and is stepped over.
                switch (reader.Name)
                {
                    case "Name":
                        control.Name = reader.ReadElementContentAsString();
                        break;

                    case "Value":
                        control.Value = reader.ReadElementContentAsString();
                        break;

                    case "ControlType":
                        control.ControlType = (DesignerControlType)Enum.Parse(typeof(DesignerControlType), reader.ReadElementContentAsString(), true);
                        break;

                    case "DisplayName":
                        control.DisplayName = reader.ReadElementContentAsString();
                        break;

                    case "Description":
                        control.Description = reader.ReadElementContentAsString();
                        break;

                    case "RequiredField":
                        control.RequiredField = BooleanHelper.GetBoolValue(reader.ReadElementContentAsString());
                        break;

                    // ListValue elements are empty and carry their data in attributes, read while
                    // the reader sits on the start tag; nothing else consumes the node, so the
                    // explicit Read moves past it.
                    case "ListValue":
                        control.ListValues.Add(new DesignerListItem() {
                            Text = reader.GetAttribute("Text"),
                            Value = reader.GetAttribute("Value")
                        });
                        reader.Read();
                        break;

                    case "ListValuesDataSourceAutoPostBack":
                        control.ListValuesDataSourceAutoPostBack = BooleanHelper.GetBoolValue(reader.ReadElementContentAsString());
                        break;

                    case "Extension":
                        control.Extension = reader.ReadElementContentAsString();
                        break;

                    case "ContentType":
                        control.ContentType = reader.ReadElementContentAsString();
                        break;

                    case "Role":
                        control.Role = reader.ReadElementContentAsString();
                        break;

                    case "Span":
                        // Parsed by name with case ignored, like Style; an unknown span name
                        // throws.
                        control.Span = (DesignerLayoutSpanEnum)Enum.Parse(typeof(DesignerLayoutSpanEnum), reader.ReadElementContentAsString(), true);
                        break;

                    case "ShowStringBuilder":
                        control.ShowStringBuilder = BooleanHelper.GetBoolValue(reader.ReadElementContentAsString());
                        break;

                    case "ShowLabel":
                        control.ShowLabel = BooleanHelper.GetBoolValue(reader.ReadElementContentAsString());
                        break;

                    case "Visible":
                        control.Visible = BooleanHelper.GetBoolValue(reader.ReadElementContentAsString());
                        break;

                    case "Enabled":
                        control.Enabled = BooleanHelper.GetBoolValue(reader.ReadElementContentAsString());
                        break;

                    default:
                        reader.Read();
                        break;
                }
            }

            return control;
        }

        private static IList<IDictionary<string, object>> ReadDynamicLayoutRowData(XmlReader reader)
        {
            var rows = new List<IDictionary<string, object>>();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Row")
                {
                    rows.Add(ReadDynamicLayoutRowDataRow(reader.ReadSubtree()));
                }
            }

            return rows;
        }

        private static IDictionary<string, object> ReadDynamicLayoutRowDataRow(XmlReader reader)
        {
            var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            // The Row start tag is skipped through the else branch, and every other element
            // becomes a key. Since elements named Row are always skipped, a data key named Row is
            // not read back. Without a schema ReadElementContentAsObject returns strings, so {Id:
            // 5, Note: null} written by ToXml comes back as {Id: "5", Note: ""}. Repeated names
            // keep the last value, with names compared without case.
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name != "Row")
                {
                    dict[reader.Name] = reader.ReadElementContentAsObject();
                }
                else
                {
                    reader.Read();
                }
            }

            return dict;
        }

    }
}
