/*
 * Exposes the reader's document, item XPath, column and namespace settings to the configuration
 * property grid. It holds no state of its own: every getter and setter forwards to the wrapped
 * reader, so grid edits take effect on the reader at once. Setting Document here runs the reader's
 * parse-and-indent step, and malformed text throws before anything changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.UI.TypeEditors;


namespace Belverel.DataSync.Providers.Ouvvi
{
	/// <summary>
	/// Internal Class only
	/// </summary>
	internal class ConnectionProperties
	{
		/// <summary>
		/// The constructor does not check this for null, so it must be given a live reader.
		/// </summary>
		private readonly OuvviQueueDataSourceReader _reader;

		/// <summary>
		/// Xml Document
		/// </summary>
		[Description("Source Xml Document")]
		[Category("Data")]
		[Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
		public string Document
		{
			get { return _reader.Document; }
			set { _reader.Document = value; }
		}

        /// <summary>
        /// Xml Item Element XPath
        /// </summary>
        [Description("XPath Expression to each Xml Node")]
        [Category("Settings")]
        public string XmlItemElementXPath
        {
            get { return _reader.XmlItemElementXPath; }
            set { _reader.XmlItemElementXPath = value; }
        }

        [Description("XPath Expression to each Item Column")]
        [Category("Settings")]
        [Editor(typeof(XmlColumnPropertyEditor), typeof(UITypeEditor))]
        public List<XmlColumnProperty> Columns
        {
            // Returns the reader's own list, so the collection editor adds and removes items
            // directly on it.
            get { return _reader.Columns; }
            set { _reader.Columns = value; }
        }

        [Description("Xml Namespaces")]
        [Category("Settings")]
        [Editor(typeof(XmlNamespacePropertyEditor), typeof(UITypeEditor))]
        public List<XmlNamespaceProperty> Namespaces
        {
            get { return _reader.Namespaces; }
            set { _reader.Namespaces = value; }
        }

        public ConnectionProperties(OuvviQueueDataSourceReader reader)
		{
			_reader = reader;
		}
	}
}
