/*
 * Reads rows out of one XML document for the sync engine and lets the user configure that read
 * through a property grid. The Document setter parses the text and keeps both an indented copy for
 * display and a parsed copy for reading. GetDataTable selects item nodes with XmlItemElementXPath
 * and fills each schema column from a per-column XPath evaluated against the item. Columns,
 * Namespaces and XmlItemElementXPath are saved as string parameters by GetInitializationParameters
 * and restored by Initialize, while the document travels separately through GetInitializationXml
 * and InitializeXml.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.Ouvvi
{
	[ProviderInfo(Name = "Ouvvi Queue Data Source", Description = "Uses XML Document from Ouvvi Queue Data Context", Group = "Belverel")]
	public class OuvviQueueDataSourceReader : DataReadOnlyReaderProviderBase, Interfaces.IDataSourceSetup
	{
        /// <summary>
        /// Created on the first display and reused by later calls, so its property grid stays bound
        /// to the same ConnectionProperties.
        /// </summary>
        private ConnectionInterface _connectionIf;
        /// <summary>
        /// Parsed form read by GetDataTable and GetInitializationXml; null until Document is first
        /// set, after which a null or empty Document leaves an empty XmlDocument rather than null.
        /// </summary>
        private XmlDocument _document;
        /// <summary>
        /// Indented text returned by the Document getter; null when the document is null or empty.
        /// </summary>
        private string _documentXml;

        /// <summary>
        /// Xml Item Element XPath Expression
        /// </summary>
        [Description("XPath Expression to each Xml Node")]
        [Category("Settings")]
        public string XmlItemElementXPath { get; set; }

        /// <summary>
        /// List of <see cref="XmlColumnProperty"/> used to Map Columns
        /// </summary>
        [Description("XPath Expression to each Item Column")]
        [Category("Settings")]
        [Editor(typeof(XmlColumnPropertyEditor), typeof(UITypeEditor))]
        public List<XmlColumnProperty> Columns { get; set; }

        /// <summary>
        /// List of <see cref="XmlNamespaceProperty"/> used to set up XmlReader Namespaces
        /// </summary>
        [Description("Xml Namespaces")]
        [Category("Settings")]
        [Editor(typeof(XmlNamespacePropertyEditor), typeof(UITypeEditor))]
        public List<XmlNamespaceProperty> Namespaces { get; set; }

        /// <summary>
		/// Source Xml Document.
		/// </summary>
		[Description("Source Xml Document")]
		[Category("Data")]
		[Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
		public string Document 
		{
			get
			{
				return _documentXml;
			}
			set
			{
				if (_documentXml != value)
				{
					// Formatting parses first and throws XmlException on malformed text, so a bad
					// value leaves both fields unchanged.
					_documentXml = FormatXmlDocument(value);
                    _document = new XmlDocument();
                    
                    if (!string.IsNullOrEmpty(value))
                        _document.LoadXml(value);
				}
			}
		}


        /// <summary>
        /// Default Constructor
        /// </summary>
        public OuvviQueueDataSourceReader()
        {
            // Lists start empty so the Count check in GetDefaultDataSchema and the property grid
            // work before Initialize runs.
            Columns = new List<XmlColumnProperty>();
            Namespaces = new List<XmlNamespaceProperty>();
        }

        /// <summary>
		/// Provides the Data.
		/// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // True only before Document has ever been set; an empty document instead yields no
            // nodes and so no rows.
            if (_document == null)
                return dt;

            // Keyed by column name; Dictionary.Add throws ArgumentException on a duplicate, so
            // configured column names must be unique.
            var columnMappings = new Dictionary<string, XmlColumnProperty>();
            foreach (var map in Columns)
                columnMappings.Add(map.Name, map);

            var schemaMapping = new DataSchemaMapping(SchemaMap, Side);
            // The prefixes registered here are the ones the item XPath and every column XPath may
            // use.
            var xmlnsManager = new XmlNamespaceManager(_document.NameTable);
            foreach (var ns in Namespaces)
                xmlnsManager.AddNamespace(ns.Prefix, ns.Uri);
            
            // With no item XPath, each top-level child of the document becomes a row, which
            // includes any XML declaration or comment alongside the root element.
            var nodes = string.IsNullOrEmpty(XmlItemElementXPath) ? _document.ChildNodes : _document.SelectNodes(XmlItemElementXPath, xmlnsManager);

            if (nodes == null)
                return dt;

            foreach (XmlNode xmlNode in nodes)
            {
                var destRow = dt.NewRow();

                // Only columns included in the schema map are filled; each is translated to the
                // other side's name, which is the key the Columns entries are stored under.
                foreach (var col in SchemaMap.GetIncludedColumns())
                {
                    var otherSideName = schemaMapping.MapColumnToDestination(col);
                    // A mapped name with no configured column, or a null entry, is skipped below.
                    XmlColumnProperty xmlColumn;
                    columnMappings.TryGetValue(otherSideName, out xmlColumn);

                    if (xmlColumn == null) continue;

                    // A column whose DataType resolves to XElement receives the matched node's
                    // full markup, any other type its text content; a missing node gives null
                    // before conversion to the table column's type.
                    if (Belverel.DataSync.DataTypeConverter.GetType(xmlColumn.DataType) == typeof(XElement))
                        destRow[col.ColumnName] = DataSchemaTypeConverter.ConvertTo(GetNodeXml(xmlNode, xmlColumn, xmlnsManager), col.DataType);
                    else
                        destRow[col.ColumnName] = DataSchemaTypeConverter.ConvertTo(GetNodeVal(xmlNode, xmlColumn, xmlnsManager), col.DataType);
                }

                // Stops reading when the store signals ABORT; rows already added stay in dt.
                if (dt.Rows.Add(destRow) == DataTableStore.ABORT)
                    break;
            }
            
            return dt;
        }
		
        /// <summary>
		/// Returns the Data Schema.
		/// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var schema = new DataSchema();

            // The document is scanned only when no columns are configured, and what it finds is
            // added to Columns itself, so it persists into GetInitializationParameters.
            if (Columns.Count == 0)
            {
                using (var sR = new StringReader(Document))
                {
                    var xmlReader = new XmlTextReader(sR);
                    // With no resolver, the reader does not fetch external DTDs or entities the
                    // document refers to.
                    xmlReader.XmlResolver = null;

                    // Every element below the root becomes one string column, deduplicated by
                    // qualified name and reusing the name as its XPath;
                    // <items><item><id>1</id></item></items> gives item and id.
                    while (xmlReader.Read())
                        if (xmlReader.Depth > 0 && xmlReader.NodeType == XmlNodeType.Element && !Columns.Exists(p => p.Name == xmlReader.Name))
                            Columns.Add(new XmlColumnProperty { Name = xmlReader.Name, DataType = typeof(string).FullName, XPathExpression = xmlReader.Name });
                }
            }

            foreach (var mappedColumn in Columns)
                schema.Map.Add(new DataSchemaItem(mappedColumn.Name, DataTypeConverter.GetType(mappedColumn.DataType), false, false, true, -1));

            return schema;
        }

        /// <summary>
        /// Initializes the Provider.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            // Both lists are replaced, so settings from earlier calls do not accumulate.
            Namespaces = new List<XmlNamespaceProperty>();
            Columns = new List<XmlColumnProperty>();

            foreach (var p in parameters)
            {
                // Every parameter's config key is recorded, including names the switch ignores.
                AddConfigKey(p.Name, p.ConfigKey);
                
                switch (p.Name)
                {
                    case "XmlItemElementXPath":
                        XmlItemElementXPath = p.Value;
                        break;

                    case "Column":
                        // Empty values are skipped because FromConfigValue would turn them into a
                        // column with an empty name.
                        if (!string.IsNullOrEmpty(p.Value))
                            Columns.Add(XmlColumnProperty.FromConfigValue(p.Value));
                        break;

                    case "Namespace":
                        if (!string.IsNullOrEmpty(p.Value))
                            Namespaces.Add(XmlNamespaceProperty.FromConfigValue(p.Value));
                        break;
                }
            }
        }


        /// <summary>
        /// Gets the Initialization Parameters.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var parameters = new List<ProviderParameter>();

            // Only the item XPath carries a config key; namespace and column entries are written
            // without one.
            parameters.Add(new ProviderParameter("XmlItemElementXPath", XmlItemElementXPath, GetConfigKey("XmlItemElementXPath")));
            parameters.AddRange(Namespaces.Select(p => new ProviderParameter("Namespace", string.Format("{0};{1}", p.Prefix, p.Uri))));
            // Fields are joined with ';' in the order FromConfigValue reads them back: Name Price,
            // XPath item/price and type System.Decimal give Price;item/price;System.Decimal.
            parameters.AddRange(Columns.Select(p => new ProviderParameter("Column", string.Format("{0};{1};{2}", p.Name, p.XPathExpression, p.DataType))));
            
            return parameters;
        }

        /// <summary>
		/// Xml Document Initialize String
		/// </summary>
		/// <param name="xmlString">The Xml document as a string.</param>
		/// <remarks>Used to 'reconstitute' the Provider for scheduled usage.</remarks>
		public override void InitializeXml(string xmlString)
		{
			// Goes through the Document setter so the text is parsed and indented exactly as a
			// grid edit would be.
			Document = xmlString;
		}


        /// <summary>
        /// XML document from which this Provider loads data.
        /// </summary>
        public override string GetInitializationXml()
        {
            // Returns the parsed document's markup, not the indented display text.
            return _document == null ? null : _document.OuterXml;
        }

        
        /// <summary>
        /// Show the User Interface.
        /// </summary>
		public void DisplayConfigurationUI(IntPtr parentHandle)
		{
            // Control.FromHandle gives null when the handle is not a Windows Forms control, so the
            // host must pass one.
            var parent = Control.FromHandle(parentHandle);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parent.Font;
            _connectionIf.Size = new Size(parent.Width, parent.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;

            // Each call adds the same control to the given parent, where Dock makes it fill the
            // area.
            parent.Controls.Add(_connectionIf);
		}


        /// <summary>
        /// No Validation Implemented.
        /// </summary>
        public bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Gets the Reader object.
        /// </summary>
        public Interfaces.IDataSourceReader GetReader()
        {
            return this;
        }

        
        private static object GetNodeVal(XmlNode node, XmlColumnProperty p, XmlNamespaceManager xmlnsManager)
        {
            // An empty XPath falls back to the column name, evaluated as a relative path such as a
            // child element name.
            var xpath = string.IsNullOrEmpty(p.XPathExpression) ? p.Name : p.XPathExpression;

            // Evaluated relative to the item node and only the first match is used: XPath id on
            // <item><id>7</id></item> yields 7 here and <id>7</id> in GetNodeXml.
            var xmlNode = node.SelectSingleNode(xpath, xmlnsManager);

            return xmlNode != null ? xmlNode.InnerText : null;
        }

        private static object GetNodeXml(XmlNode node, XmlColumnProperty p, XmlNamespaceManager xmlnsManager)
        {
            var xpath = String.IsNullOrEmpty(p.XPathExpression) ? p.Name : p.XPathExpression;

            var xmlNode = node.SelectSingleNode(xpath, xmlnsManager);

            return xmlNode != null ? xmlNode.OuterXml : null;
        }

        private static string FormatXmlDocument(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString))
                return null;

            var doc = new XmlDocument();

            doc.LoadXml(xmlString);

            using (var stream = new MemoryStream())
            {
                // The parameterless UTF8Encoding writes no byte-order mark, so the text read back
                // starts directly with the markup.
                var writer = new System.Xml.XmlTextWriter(stream, new UTF8Encoding());

                try
                {
                    writer.Formatting = System.Xml.Formatting.Indented;
                    doc.WriteTo(writer);
                    // Flush must come before the rewind, or buffered output would be missing from
                    // what the reader reads.
                    writer.Flush();

                    stream.Seek(0, SeekOrigin.Begin);

                    using (var reader = new StreamReader(stream, new UTF8Encoding()))
                        return reader.ReadToEnd();
                }
                finally
                {
                    if (writer != null)
                        writer.Close();
                }
            }
        }
	}
}
