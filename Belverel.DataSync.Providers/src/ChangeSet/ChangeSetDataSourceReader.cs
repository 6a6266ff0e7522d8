/*
 * Reads a changeset XML file into a data table. The file's Schema element supplies the column
 * names and types, and each C, D or U element becomes one row when its Include setting allows it.
 * GetDataTable first calls GetDefaultDataSchema, which opens the file on its own, and then opens
 * the file again to hand each chosen row element to ReadRow. ReadRow and its helpers share one
 * XmlTextReader and use element depth to find where an element ends, so each one must leave the
 * reader where its caller expects. The settings round-trip through GetInitializationParameters and
 * Initialize, and are edited in a property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.ChangeSet
{
    [ProviderInfo(Name = "Belverel Changeset", Description = "Reads a Belverel Changeset Datafile", Group = "Belverel")]
    public class ChangeSetDataSourceReader : DataReadOnlyReaderProviderBase, IDataSourceSetup
    {
        /// <summary>
        /// Created on the first DisplayConfigurationUI call, so later calls reuse the same grid
        /// instance.
        /// </summary>
        private ConnectionInterface _connectionIf;
        
        [Category("Connection")]
        [Description("Location of Changeset File")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string FileName {get; set; }

        [Category("Connection")]
        [Description("Include Created rows.")]
        public bool IncludeCreated { get; set; }

        [Category("Connection")]
        [Description("Include Deleted rows.")]
        public bool IncludeDeleted { get; set; }

        [Category("Connection")]
        [Description("Include Updated rows either Before or After update value.")]
        public IncludeUpdatedOption IncludeUpdated { get; set; }

        public ChangeSetDataSourceReader()
        {
            IncludeCreated = true;
            IncludeDeleted = false;
            IncludeUpdated = IncludeUpdatedOption.AfterValue;
        }

        /// <summary>
        /// Fills dt and returns the same instance. Values are placed by their position in the
        /// file's schema and then looked up by column name when each row is added.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var included = SchemaMap.GetIncludedColumns();

            // The schema is read from the file itself, so its column order matches the order of
            // the V and UV values inside each row.
            var schema = GetDefaultDataSchema().Map.ToArray();

            // Maps column names to positions, ignoring case. If two columns share a name, the
            // later position wins, and a name that is missing from the file's schema makes the
            // lookup throw KeyNotFoundException.
            var schemaIndexDictionary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (var i = 0; i < schema.Length; i++)
            {
                schemaIndexDictionary[schema[i].ColumnName] = i;
            }

            using (var reader = new XmlTextReader(FileName))
            {
            // Keeps the reader from resolving external resources, such as a DTD, that the file
            // refers to.
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // A change element whose setting is off is not read as a row. Its children are
                    // still visited by this loop, but none of them is named C, D or U.
                    if (reader.Name.Equals("C") && IncludeCreated)
                    {
                        var row = ReadRow(reader, schema);

                        // The callback ignores its item argument and returns the captured row's
                        // value at the column's position. For example, with a schema of Id and
                        // Name, asking for "name" yields row[1].
                        dt.Rows.Add(mapping, included, (item, columnName) => row[schemaIndexDictionary[columnName]]);
                    }
                    else if (reader.Name.Equals("D") && IncludeDeleted)
                    {
                        var row = ReadRow(reader, schema);

                        dt.Rows.Add(mapping, included, (item, columnName) => row[schemaIndexDictionary[columnName]]);
                    }
                    else if (reader.Name.Equals("U") && IncludeUpdated != IncludeUpdatedOption.No)
                    {
                        var row = ReadRow(reader, schema);

                        dt.Rows.Add(mapping, included, (item, columnName) => row[schemaIndexDictionary[columnName]]);
                    }
                }
            }
            }

            return dt;
        }

        /// <summary>
        /// The parameter names match those that Initialize reads, with the enum written as its
        /// member name and the booleans as True or False.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>(
                new[] { new ProviderParameter("FileName", FileName),
                        new ProviderParameter("IncludeCreated", IncludeCreated.ToString()),
                        new ProviderParameter("IncludeUpdated", IncludeUpdated.ToString()),
                        new ProviderParameter("IncludeDeleted", IncludeDeleted.ToString()),
                });
        }

        /// <summary>
        /// Unknown parameter names are ignored, and any setting that is not supplied keeps its
        /// current value. Boolean text that cannot be parsed also leaves its setting unchanged.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var p in parameters)
            {
                switch (p.Name)
                {
                    case "FileName":
                        FileName = p.Value;
                        break;
                    case "IncludeCreated":
                        if (bool.TryParse(p.Value, out var created))
                        {
                            IncludeCreated = created;
                        }
                        break;
                    case "IncludeDeleted":
                        if (bool.TryParse(p.Value, out var deleted))
                        {
                            IncludeDeleted = deleted;
                        }
                        break;
                    case "IncludeUpdated":
                        // Parsing is case-insensitive. Unlike the boolean settings, text that
                        // names no member throws ArgumentException instead of being ignored.
                        IncludeUpdated = (IncludeUpdatedOption)Enum.Parse(typeof(IncludeUpdatedOption), p.Value, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the columns of the first Schema element in the file, or an empty schema when the
        /// file has none.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var result = new DataSchema();

            using (var reader = new XmlTextReader(FileName))
            {
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Schema"))
                {
                    ReadSchemaElement(reader, result);
                    break;
                }
            }
            }

            return result;
        }

        /// <summary>
        /// The handle must belong to a Windows Forms control, because Control.FromHandle returns
        /// null otherwise and the Font access would then fail. Each call adds the control to the
        /// parent, docked to fill it.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentControl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                // The grid edits a wrapper that forwards every property to this reader, so changes
                // apply to this instance directly.
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parentControl.Font;
            _connectionIf.Size = new Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            parentControl.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            return true;
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }

        /// <summary>
        /// Adds one schema item per Column element read after the Schema start tag, in document
        /// order, and that order fixes each column's position in rows. A missing key attribute
        /// means the column is not a key.
        /// </summary>
        private void ReadSchemaElement(XmlTextReader reader, DataSchema schema)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Column"))
                {
                    var name = reader.GetAttribute("name");
                    var key = reader.GetAttribute("key") != null ? reader.GetAttribute("key") : bool.FalseString;
                    var t = reader.GetAttribute("type");

                    schema.Map.Add(new DataSchemaItem(name, DataTypeConverter.GetType(t), DataSchemaTypeConverter.ConvertTo<bool>(key), false, true));
                }
            }
        }

        /// <summary>
        /// Returns one slot per schema column, filled in order by the position of each V or UV
        /// child, and slots with no child stay null. For example, with Id:Int32 and Name:String,
        /// the row &lt;C&gt;&lt;V&gt;5&lt;/V&gt;&lt;V n="1"/&gt;&lt;/C&gt; puts "5" converted to
        /// Int32 in slot 0 and leaves slot 1 null.
        /// </summary>
        private object[] ReadRow(XmlTextReader reader, DataSchemaItem[] schema)
        {
            var result = new object[schema.Length];

            var i = 0;

            // This is the row element's depth, and the loop ends when the reader comes back to it
            // at the row's end tag.
            var depth = reader.Depth;
            // ReadElementContentAsString leaves the reader on the node after the end tag, so the
            // next Read has to be skipped or that node would be missed.
            var consumed = false;

            while (consumed || reader.Read())
            {
                consumed = false;

                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {                  
                    if (reader.Name.Equals("V"))
                    {
                        var n = reader.GetAttribute("n");

                        // n="1" leaves the slot null while still using up its position.
                        if (n != null && n.Equals("1"))
                        {
                            i++;
                            continue;
                        }

                        // Values beyond the schema's column count are not stored but are still
                        // counted.
                        if (i < schema.Length)
                        {
                            switch (schema[i].DataType.FullName)
                            {
                                case "System.Byte[]":
                                    result[i] = Convert.FromBase64String(reader.ReadElementContentAsString());
                                    consumed = true;
                                    break;
                                // The array readers stop on the V end tag rather than past it, so
                                // consumed stays false and the next Read steps past that tag.
                                case "System.Int32[]":
                                    result[i] = ReadIntArray(reader);
                                    break;
                                case "System.String[]":
                                    result[i] = ReadStringArray(reader);
                                    break;
                                default:
                                    result[i] = DataSchemaTypeConverter.ConvertTo(reader.ReadElementContentAsString(), schema[i].DataType);
                                    consumed = true;
                                    break;
                            }
                        }

                        i++;

                        continue;
                    }

                    // ReadUpdatedValue takes one child of UV. This loop then passes over any of
                    // the UV's nodes that were left unread, because none of them is named V or UV.
                    if (reader.Name.Equals("UV"))
                    {
                        if (i < schema.Length)
                        {
                            result[i] = ReadUpdatedValue(reader, schema[i]);
                        }

                        i++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first B child when the option is Before, or the first A child when it is
        /// AfterValue. The result is null when that child has n="1", or when no child matches
        /// before the UV end tag, which is always the case for any other option.
        /// </summary>
        private object ReadUpdatedValue(XmlTextReader reader, DataSchemaItem schemaitem)
        {
            var depth = reader.Depth;

            while (reader.Read())
            {
                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if ((reader.Name.Equals("B") && IncludeUpdated == IncludeUpdatedOption.Before) ||
                        (reader.Name.Equals("A") && IncludeUpdated == IncludeUpdatedOption.AfterValue))
                    {
                        var n = reader.GetAttribute("n");

                        if (n != null && n.Equals("1"))
                        {
                            return null;
                        }

                        switch (schemaitem.DataType.FullName)
                        {
                            case "System.Byte[]":
                                return Convert.FromBase64String(reader.ReadElementContentAsString());
                            case "System.Int32[]":
                                return ReadIntArray(reader);
                            case "System.String[]":
                                return ReadStringArray(reader);
                            default:
                                return DataSchemaTypeConverter.ConvertTo(reader.ReadElementContentAsString(), schemaitem.DataType);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the text of each S child and stops on the end tag of the element the reader
        /// started on.
        /// </summary>
        private string[] ReadStringArray(XmlTextReader reader)
        {
            var items = new List<string>();

            var depth = reader.Depth;
            var consumed = false;

            while (consumed || reader.Read())
            {
                consumed = false;

                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("S"))
                {
                    items.Add(reader.ReadElementContentAsString());
                    consumed = true;
                }
            }

            return items.ToArray();
        }

        private int[] ReadIntArray(XmlTextReader reader)
        {
            var items = new List<int>();

            var depth = reader.Depth;
            var consumed = false;

            while (consumed || reader.Read())
            {
                consumed = false;

                if (reader.Depth == depth)
                    break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("I"))
                {
                    items.Add(reader.ReadElementContentAsInt());
                    consumed = true;
                }
            }

            return items.ToArray();
        }
    }
}
