/*
 * Reads an RSS or other XML document, from a local path or a URL, into rows. Each node matched by
 * XmlItemElementXPath becomes one row, and each configured column takes its value from an XPath
 * relative to that node. While reading, it also stores the channel's title, link, description and
 * ttl, which RssDataSourceWriter writes back out. Settings arrive through Initialize and are saved
 * through GetInitializationParameters, or are edited in a property grid through
 * ConnectionProperties. GetWriter returns a real writer only when the document is a local file;
 * otherwise it returns a NullWriterDataSourceProvider.
 */
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Belverel.DataSync.Providers.Rss
{
    [ProviderInfo(Name = "RSS/XML File", Description = "Connects to a RSS Feed", Group = "Xml")]
    public class RssDataSourceReader : DataReaderProviderBase, IDataSourceSetup
    {
        #region Properties

        /// <summary>
        /// Holds either a file path or a URL. ReadWrite, Validate and the writer all parse it with
        /// new Uri, so it must be an absolute path or URI.
        /// </summary>
        [Description("Path to XML Document")]
        [Category("Settings")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string XmlDocumentUrl { get; set; }

        /// <summary>
        /// Evaluated against the whole document, so the default //item matches item elements at any
        /// depth. The writer strips the leading slashes from it to get the element name it writes
        /// for each row.
        /// </summary>
        [Description("XPath Expression to each Xml Node")]
        [Category("Settings")]
        public string XmlItemElementXPath { get; set; }

        /// <summary>
        /// Used by the writer for DateTime columns and lastBuildDate, and by Validate for the
        /// skeleton file's lastBuildDate.
        /// </summary>
        [Description("Output Date Format String")]
        [Category("Settings.Writer")]
        public string OutputDateFormat { get; set; }

        [Description("XPath Expression to each Item Column")]
        [Category("Settings")]
        [Editor(typeof(XmlColumnPropertyEditor), typeof(UITypeEditor))]
        public List<XmlColumnProperty> Columns { get; set; }

        /// <summary>
        /// When false, a missing file or a failed web request during GetDataTable is swallowed, and
        /// the store is returned as it stands.
        /// </summary>
        [Description("Check that the Source File exits otherwise throw an error.")]
        [Category("Settings")]
        public bool CheckSourceExists { get; set; }

        /// <summary>
        /// Filled from the document's channel element by GetDataTable. These channel values are
        /// hidden from the grid and left out of the initialization parameters.
        /// </summary>
        [Browsable(false)]
        public string ChannelTitle { get; set; }
        [Browsable(false)]
        public string ChannelDescription { get; set; }
        [Browsable(false)]
        public string ChannelLink { get; set; }
        [Browsable(false)]
        public string ChannelTtl { get; set; }

        private ConnectionInterface _connectionIf;

        /// <summary>
        /// True only when XmlDocumentUrl parses as a file URI or an absolute local path, for
        /// example C:\feeds\news.xml; an http feed or an empty value gives false. The setter
        /// discards whatever it is given, so this value always follows XmlDocumentUrl.
        /// </summary>
        public override bool ReadWrite
        {
            get
            {
                if (string.IsNullOrEmpty(XmlDocumentUrl))
                    return false;

                Uri uri = new Uri(XmlDocumentUrl);

                if (uri.IsFile)
                {
                    return true;
                }

                return false;
            }
            set { /*Ignore*/ }
        }

        #endregion

        /// <summary>
        /// The defaults describe a plain RSS 2.0 feed: every item element, with nine columns for
        /// its common child elements. pubDate is read as DateTime and the other eight as strings.
        /// Initialize replaces this whole column list.
        /// </summary>
        public RssDataSourceReader()
        {
            CheckSourceExists = true;
            OutputDateFormat = "ddd, dd MMM yyyy HH:mm:ss K";
            XmlItemElementXPath = "//item";
            Columns = new List<XmlColumnProperty>
            {
                new XmlColumnProperty {Name = "Link", DataType = "System.String", XPathExpression = "link"},
                new XmlColumnProperty {Name = "Guid", DataType = "System.String", XPathExpression = "guid"},
                new XmlColumnProperty {Name = "Author", DataType = "System.String", XPathExpression = "author"},
                new XmlColumnProperty {Name = "Title", DataType = "System.String", XPathExpression = "title"},
                new XmlColumnProperty {Name = "Description", DataType = "System.String", XPathExpression = "description"},
                new XmlColumnProperty {Name = "Comments", DataType = "System.String", XPathExpression = "comments"},
                new XmlColumnProperty {Name = "Source", DataType = "System.String", XPathExpression = "source"},
                new XmlColumnProperty {Name = "Category", DataType = "System.String", XPathExpression = "category"},
                new XmlColumnProperty {Name = "PublishDate", DataType = "System.DateTime", XPathExpression = "pubDate"}
            };
        }

        /// <summary>
        /// Adds one DataTable column per configured column, with DataTypeConverter.GetType resolving names such
        /// as "System.String".
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            // An empty Columns list gives a schema with no columns.
            DataTable dataTable = new DataTable();

            foreach (var property in this.Columns)
                dataTable.Columns.Add(property.Name, DataTypeConverter.GetType(property.DataType));

            return new DataSchema(dataTable);
        }

        /// <summary>
        /// Loads the whole document first, then adds one row per item node to the given store,
        /// filling only the included schema columns. It returns the same store it was given.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // Column names must be unique: Dictionary.Add throws ArgumentException on a repeated
            // name, and it does so before anything is loaded and outside the catch blocks below.
            Dictionary<string, XmlColumnProperty> propertyDic = new Dictionary<string, XmlColumnProperty>();

            foreach (XmlColumnProperty p in Columns)
                propertyDic.Add(p.Name, p);

            // Maps schema columns to this provider's side, so each included column can be matched
            // to a configured column by name.
            DataSchemaMapping mapping = new DataSchemaMapping(SchemaMap, Side);

            try
            {
                // The document has no resolver of its own; loading goes entirely through the
                // XmlReader created below.
                var doc = new XmlDocument
                {
                    XmlResolver = null
                };

                // The reader's resolver opens XmlDocumentUrl and passes WebCredentials.Credentials
                // along for web addresses. Any DTD is skipped rather than processed.
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = new XmlUrlResolver
                    {
                        Credentials = WebCredentials.Credentials
                    }
                };

                using (XmlReader xmlReader = XmlReader.Create(XmlDocumentUrl, settings))
                {
                    doc.Load(xmlReader);
                }

                // Channel fields come from the first channel element found anywhere in the
                // document. A field that is absent keeps its previous value, including a value
                // left over from an earlier load.
                XmlNode channelNode = doc.SelectSingleNode("//channel");

                if (channelNode != null)
                {
                    XmlNode titleNode = channelNode.SelectSingleNode("title");
                    if (titleNode != null)
                        ChannelTitle = titleNode.InnerText;

                    XmlNode linkNode = channelNode.SelectSingleNode("link");
                    if (linkNode != null)
                        ChannelLink = linkNode.InnerText;

                    XmlNode descNode = channelNode.SelectSingleNode("description");
                    if (descNode != null)
                        ChannelDescription = descNode.InnerText;

                    XmlNode ttlNode = channelNode.SelectSingleNode("ttl");
                    if (ttlNode != null)
                        ChannelTtl = ttlNode.InnerText;
                }

                // Read in Xml
                XmlNodeList nodes = doc.SelectNodes(XmlItemElementXPath);

                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        var dtr = dt.NewRow();

                        // Only included schema columns are filled. Each one is mapped to its
                        // destination name, which must equal a configured column Name, and the
                        // value is stored under the schema column's own name. For example, a
                        // schema column mapped to PublishDate reads the pubDate child and converts
                        // it to that schema column's type.
                        foreach (var m in SchemaMap.GetIncludedColumns())
                        {
                            var colName = mapping.MapColumnToDestination(m);

                            // A mapped name with no configured column is skipped.
                            if (!propertyDic.TryGetValue(colName, out var prop))
                                continue;

                            // A column typed XElement keeps the matched node's full markup through
                            // GetNodeXml; every other type takes the node's text through
                            // GetNodeVal.
                            if (DataTypeConverter.GetType(prop.DataType) == typeof(XElement))
                            {
                                dtr[m.ColumnName] = DataSchemaTypeConverter.ConvertTo(GetNodeXml(node, prop), m.DataType);
                            }
                            else
                            {
                                dtr[m.ColumnName] = DataSchemaTypeConverter.ConvertTo(GetNodeVal(node, prop), m.DataType);
                            }
                        }

                        // When the store answers ABORT, reading stops early; rows already added
                        // stay in the store that is returned.
                        if (dt.Rows.Add(dtr) == DataTableStore.ABORT)
                        {
                            break;
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file ends reading quietly unless CheckSourceExists is set.
                if (CheckSourceExists)
                    throw;
            }
            catch (WebException)
            {
                // A failed web request follows the same rule as a missing file.
                if (CheckSourceExists)
                    throw;
            }

            return dt;
        }

        /// <summary>
        /// Selects relative to the item node and falls back to the column Name when XPathExpression
        /// is empty. For Name Title with no expression it selects the child Title; the match is
        /// case-sensitive, so a title element would not be found. It returns the node's text with
        /// all descendants joined, or null when nothing matches.
        /// </summary>
        private static object GetNodeVal(XmlNode node, XmlColumnProperty p)
        {
            var xpath = string.IsNullOrEmpty(p.XPathExpression) ? p.Name : p.XPathExpression;

            XmlNode nodeValue = node.SelectSingleNode(xpath);

            return nodeValue != null ? nodeValue.InnerText : null;
        }

        /// <summary>
        /// Uses the same lookup as GetNodeVal but returns the matched node's markup including its
        /// own tag, for example &lt;category&gt;x&lt;/category&gt; rather than x.
        /// </summary>
        private static object GetNodeXml(XmlNode node, XmlColumnProperty p)
        {
            var xpath = string.IsNullOrEmpty(p.XPathExpression) ? p.Name : p.XPathExpression;

            XmlNode nodeValue = node.SelectSingleNode(xpath);

            return nodeValue != null ? nodeValue.OuterXml : null;
        }

        /// <summary>
        /// Starts from an empty column list, which drops the constructor defaults, so only Column
        /// parameters define columns. Other settings keep their current values when their parameter
        /// is absent. Every parameter's config key is recorded, even for names the switch ignores.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            Columns = new List<XmlColumnProperty>();

            foreach (ProviderParameter p in parameters)
            {
                AddConfigKey(p.Name, p.ConfigKey);

                switch (p.Name)
                {
                    case "OutputDateFormat":
                        OutputDateFormat = p.Value;
                        break;
                    case "XmlDocumentUrl":
                        XmlDocumentUrl = p.Value;
                        break;
                    case "XmlItemElementXPath":
                        XmlItemElementXPath = p.Value;
                        break;
                    case "CheckSourceExists":
                        bool checkSourceExists;

                        // A value that does not parse as a boolean leaves CheckSourceExists as it
                        // was, which is true from the constructor.
                        if (!bool.TryParse(p.Value, out checkSourceExists))
                            break;

                        CheckSourceExists = checkSourceExists;

                        break;

                    case "Column":
                        // Empty Column values are skipped; any other value is parsed by
                        // XmlColumnProperty.FromConfigValue.
                        if (!string.IsNullOrEmpty(p.Value))
                            Columns.Add(XmlColumnProperty.FromConfigValue(p.Value));
                        break;
                }
            }
        }

        /// <summary>
        /// Produces the parameters that Initialize reads back in; the Channel values are not
        /// included. Each column becomes one Column parameter with no config key, valued
        /// Name;XPathExpression;DataType, for example PublishDate;pubDate;System.DateTime.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            List<ProviderParameter> parameters = new List<ProviderParameter>();

            parameters.Add(new ProviderParameter("XmlDocumentUrl", XmlDocumentUrl, GetConfigKey("XmlDocumentUrl")));
            parameters.Add(new ProviderParameter("XmlItemElementXPath", XmlItemElementXPath, GetConfigKey("XmlItemElementXPath")));
            parameters.Add(new ProviderParameter("OutputDateFormat", OutputDateFormat, GetConfigKey("OutputDateFormat")));
            parameters.Add(new ProviderParameter("CheckSourceExists", CheckSourceExists.ToString(), GetConfigKey("CheckSourceExists")));

            foreach (XmlColumnProperty p in Columns)
            {
                parameters.Add(new ProviderParameter("Column", string.Format("{0};{1};{2}", p.Name, p.XPathExpression, p.DataType)));
            }

            return parameters;
        }

        /// <summary>
        /// Whether the writer is real depends on ReadWrite, so only local files get one. The writer
        /// shares this reader's SchemaMap, so both use the same column inclusion.
        /// </summary>
        public override IDataSourceWriter GetWriter()
        {
            if (ReadWrite)
            {
                return new RssDataSourceWriter
                {
                    SchemaMap = SchemaMap
                };
            }

            // Return NULL WRITER..
            return new NullWriterDataSourceProvider
            {
                SchemaMap = SchemaMap
            };
        }

        /// <summary>
        /// Builds the settings control on the first call and reuses it afterwards. The grid edits a
        /// ConnectionProperties wrapper that writes straight into this reader. Each call sizes the
        /// control to the parent, docks it to fill, and adds it to the parent's controls.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            Control parentControl = Control.FromHandle(parent);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();

                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parentControl.Font;

            _connectionIf.Size = new Size(parentControl.Width, parentControl.Height);
            _connectionIf.Location = new Point(0, 0);

            _connectionIf.Dock = DockStyle.Fill;

            parentControl.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Returns true only when every check passes. Any exception, including one from new Uri or
        /// from GetDefaultDataSchema, is shown in a message box and turns into false.
        /// </summary>
        public bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(XmlDocumentUrl))
                    throw new ArgumentException("You must specify a Url to the Xml Document.");

                if (string.IsNullOrEmpty(XmlItemElementXPath))
                    throw new ArgumentException("You must specify the XPath to each Item in the Xml Document");

                if (Columns.Count == 0)
                    throw new ArgumentException("You must specify at least 1 return column.");

                Uri url = new Uri(XmlDocumentUrl);
                // A local file that does not exist yet is created as an empty RSS 2.0 skeleton: a
                // channel with blank title, link and description plus a lastBuildDate.
                // GetDataTable then finds a channel and no items, so it adds zero rows.
                if (url.IsFile && !File.Exists(url.LocalPath))
                {
                    using (FileStream stream = File.Open(url.LocalPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding()))
                    {
                        writer.Formatting = Formatting.Indented;

                        writer.WriteStartDocument();
                        writer.WriteStartElement("rss");
                        writer.WriteAttributeString("version", "2.0");
                        writer.WriteStartElement("channel");
                        writer.WriteElementString("title", string.Empty);
                        writer.WriteElementString("link", string.Empty);
                        writer.WriteElementString("description", string.Empty);
                        writer.WriteElementString("lastBuildDate", DateTime.Now.ToString(OutputDateFormat));
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                    }
                }

                // Called only so that its exceptions surface: building the schema resolves every
                // column's DataType, and the result itself is discarded.
                GetDefaultDataSchema();

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Rss Reader", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }

            return false;
        }

        /// <summary>
        /// The provider is its own reader, so settings edited in the UI apply to the reader
        /// directly.
        /// </summary>
        public IDataSourceReader GetReader()
        {
            return this;
        }
    }
}
