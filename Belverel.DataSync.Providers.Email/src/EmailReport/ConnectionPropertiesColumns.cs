/*
 * Exposes an EmailReportDataSourceReader's column list and DateTime format as categorized,
 * described property-grid entries with a custom column editor and a format converter. Nothing is
 * stored here: every getter and setter passes straight through to the reader given to the
 * constructor, so edits take effect on that reader at once.
 */
using Belverel.DataSync.Providers.Email.EmailReport.TypeEditors;
using Belverel.DataSync.Providers.FileTable.Handlers.Csv.TypeConverters;
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Providers.Email.EmailReport
{
    class ConnectionPropertiesColumns
    {
        EmailReportDataSourceReader _reader;
        /// <summary>
        /// The Editor attribute makes the property grid open EmailReportColumnEditor for this list.
        /// </summary>
        [Category("Datasource")]
        [Description("The datasource column collection.")]
        [Editor(typeof(EmailReportColumnEditor), typeof(UITypeEditor))]
        public System.Collections.Generic.List<EmailReportColumn> Columns
        {
            get { 
                return _reader.Columns; }
            set { 
                _reader.Columns = value; }
        }

        [Category("Datasource")]
        [TypeConverter(typeof(DateTimeFormatTypeConverter))]
        [Description("Format specification to use when converting DateTime to string.")]
        public string DateTimeFormat
        {
            get { return _reader.DateTimeFormat; }
            set { _reader.DateTimeFormat = value;  }
        }

        public ConnectionPropertiesColumns(EmailReportDataSourceReader reader)
        {
            _reader = reader;
        }
    }
}
