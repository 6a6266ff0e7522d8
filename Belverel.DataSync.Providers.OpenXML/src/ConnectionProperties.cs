using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.OpenXML.TypeConverters;
using Belverel.DataSync.Providers.OpenXML.TypeEditors;

namespace Belverel.DataSync.Providers.OpenXML
{
    /// <summary>
    /// A grid-facing view of the reader that shows its file, sheet and style settings. Every edit
    /// is written straight through to the reader.
    /// </summary>
    internal class ConnectionProperties
    {
        [Category("Settings")]
        [Description("Filename of Excel document")]
        [Editor(typeof(FileTypeEditor), typeof(UITypeEditor))]
        public string FileName
        {
            get { return _reader.FileName; }
            set { _reader.FileName = value; }
        }

        [Category("Settings")]
        [Description("Excel Worksheet to Open")]
        [TypeConverter(typeof(WorksheetTypeConverter))]
        public string Worksheet
        {
            get { return _reader.Worksheet; }
            set { _reader.Worksheet = value; }
        }

        [Category("Settings")]
        [Description("Row number of Header Row")]
        public int HeaderRowIndex
        {
            get { return _reader.HeaderRowIndex; }
            set { _reader.HeaderRowIndex = value; }
        }

        [Category("Settings")]
        [Description("The number of Decimal Places to apply Rounding for Decimal, Double and Single Datatypes.")]
        public int RoundingDecimalPlaces
        {
            get { return _reader.RoundingDecimalPlaces; }
            set { _reader.RoundingDecimalPlaces = value; }
        }

        [Category("Styles")]
        [Description(".NET Formatter Style for Guid's")]
        [TypeConverter(typeof(GuidFormatterTypeConverter))]
        public string GuidFormatStyle
        {
            get { return _reader.GuidFormatStyle; }
            set { _reader.GuidFormatStyle = value; }
        }

        [Category("Styles")]
        [Description("Excel DateTime Format style")]
        [TypeConverter(typeof(DateTimeFormatterTypeConverter))]
        public string DateTimeFormatStyle
        {
            get { return _reader.DateTimeFormatStyle; }
            set { _reader.DateTimeFormatStyle = value; }
        }

        [Category("Styles")]
        [Description("Excel Date Format style")]
        [TypeConverter(typeof(DateTimeFormatterTypeConverter))]
        public string DateFormatStyle
        {
            get { return _reader.DateFormatStyle; }
            set { _reader.DateFormatStyle = value; }
        }

        [Category("Styles")]
        [Description("Excel TimeSpan Format style")]
        [TypeConverter(typeof(DateTimeFormatterTypeConverter))]
        public string TimeSpanFormatStyle
        {
            get { return _reader.TimeSpanFormatStyle; }
            set { _reader.TimeSpanFormatStyle = value; }
        }

        [Category("Settings.Writer")]
        [Description("The column in the Sheet that returns the path to the Blob filename.")]
        [TypeConverter(typeof(BlobTypeConverter))]
        public string BlobFileName
        {
            get { return _reader.BlobFileName; }
            set { _reader.BlobFileName = value; }
        }

        [Category("Settings.Writer")]
        [Description("The base path to the file.")]
        public string BlobBasePath
        {
            get { return _reader.BlobBasePath; }
            set { _reader.BlobBasePath = value; }
        }

        private readonly OpenXMLDataSourceReader _reader;

        /// <summary>
        /// The reader's schema, which BlobTypeConverter asks the edited object for.
        /// </summary>
        public DataSchema GetDefaultDataSchema(bool fromCache)
        {
            return _reader.GetDefaultDataSchema(fromCache);
        }

        public ConnectionProperties(OpenXMLDataSourceReader reader)
        {
            _reader = reader;
        }
    }
}
