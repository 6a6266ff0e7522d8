/*
 * Shows three reader settings in the property grid. Each property reads and writes straight
 * through to the wrapped RssDataSourceReader, so edits in the grid change the reader itself and
 * nothing has to be copied back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Belverel.DataSync.Providers.Rss
{
    internal class ConnectionProperties
    {
        [Description("Path to XML Document")]
        [Category("Settings")]
        [Editor(typeof(PathTypeEditor), typeof(UITypeEditor))]
        public string XmlDocumentUrl
        {
            get { return _reader.XmlDocumentUrl; }
            set { _reader.XmlDocumentUrl = value; }
        }

        [Description("XPath Expression to each Xml Node")]
        [Category("Settings")]
        public string XmlItemElementXPath
        {
            get { return _reader.XmlItemElementXPath; }
            set { _reader.XmlItemElementXPath = value; }
        }

        /// <summary>
        /// Hands the grid the reader's own list object rather than a copy, so changes to its items
        /// reach the reader directly.
        /// </summary>
        [Description("XPath Expression to each Item Column")]
        [Category("Settings")]
        [Editor(typeof(XmlColumnPropertyEditor), typeof(UITypeEditor))]
        public List<XmlColumnProperty> Columns
        {
            get { return _reader.Columns; }
            set { _reader.Columns = value; }
        }


        /// <summary>
        /// Set once by the constructor. Every property goes through it, so a null reader makes each
        /// get or set throw NullReferenceException.
        /// </summary>
        private readonly RssDataSourceReader _reader;

        public ConnectionProperties(RssDataSourceReader reader)
        {
            this._reader = reader;
        }
    }
}
