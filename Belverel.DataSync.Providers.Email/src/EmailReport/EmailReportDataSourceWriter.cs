using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Independentsoft.Exchange;

namespace Belverel.DataSync.Providers.Email.EmailReport
{
    /// <summary>
    /// Collects the added and changed rows and sends them in one email through the reader's
    /// Exchange service: header text, body, the rows as an HTML table and footer text, with the
    /// rows also attached as CSV when the reader asks for an attachment.
    /// </summary>
    public class EmailReportDataSourceWriter : DataWriterProviderBase, IDataSourceWriter
    {
        private EmailReportDataSourceReader Reader;
        private DataSchemaMapping Mapping { get; set; }
        private readonly List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();

        public override void AddItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            int i = 0;

            foreach (var item in items.Select(a => new DataCompareItemInvariant(a)))
            {
                Automation?.BeforeAddItem(this, item, null);

                if (item.Sync)
                {
                    _rows.Add(AddItemToDictionary(Mapping, item));
                    Automation?.AfterAddItem(this, item, null);
                }

                status.Progress(items.Count, ++i);
            }
        }

        public override void UpdateItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
            int i = 0;

            foreach (var item in items.Select(a => new DataCompareItemInvariant(a)))
            {
                Automation?.BeforeUpdateItem(this, item, null);

                if (item.Sync)
                {
                    _rows.Add(UpdateItemToDictionary(Mapping, item));
                    Automation?.AfterUpdateItem(this, item, null);
                }

                status.Progress(items.Count, ++i);
            }
        }

        /// <summary>
        /// A report holds no rows, so there is nothing to delete.
        /// </summary>
        public override void DeleteItems(List<DataCompareItem> items, IDataSynchronizationStatus status)
        {
        }

        public override void Execute(List<DataCompareItem> addItems, List<DataCompareItem> updateItems, List<DataCompareItem> deleteItems, IDataSourceReader reader, IDataSynchronizationStatus status)
        {
            Reader = reader as EmailReportDataSourceReader;
            Mapping = new DataSchemaMapping(SchemaMap, DataCompare);

            if (addItems != null && status.ContinueProcessing)
            {
                AddItems(addItems, status);
            }

            if (updateItems != null && status.ContinueProcessing)
            {
                UpdateItems(updateItems, status);
            }

            if (status.ContinueProcessing)
            {
                Send();
                status.Message($"Email report with {_rows.Count} rows sent to {Reader.ToAddress}.");
            }
        }

        private void Send()
        {
            var service = Reader.GetService();

            var message = new Message();
            message.Subject = Reader.Subject;
            message.Body = new Independentsoft.Exchange.Body(GetHtml(), BodyType.Html);

            foreach (var address in (Reader.ToAddress ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                message.ToRecipients.Add(new Mailbox(address.Trim()));
            }

            // The message is created in Drafts so the attachment can be added before it is sent.
            var itemId = service.CreateItem(message, StandardFolder.Drafts);

            if (Reader.Attachment)
            {
                service.CreateAttachment(new FileAttachment(Reader.AttachmentName, Encoding.UTF8.GetBytes(GetCsv())), itemId);
            }

            service.Send(itemId);
        }

        private string GetHtml()
        {
            var sb = new StringBuilder();
            sb.Append("<html><body>");
            sb.Append(Reader.HeaderText);
            sb.Append(Reader.Body);
            sb.Append("<table border=\"1\"><tr>");
            foreach (var column in Reader.Columns)
            {
                sb.Append("<th>").Append(WebUtility.HtmlEncode(column.Name)).Append("</th>");
            }
            sb.Append("</tr>");
            foreach (var row in _rows)
            {
                sb.Append("<tr>");
                foreach (var column in Reader.Columns)
                {
                    sb.Append("<td>").Append(WebUtility.HtmlEncode(GetText(row, column.Name))).Append("</td>");
                }
                sb.Append("</tr>");
            }
            sb.Append("</table>");
            sb.Append(Reader.FooterText);
            sb.Append("</body></html>");
            return sb.ToString();
        }

        private string GetCsv()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(",", Reader.Columns.Select(c => Quote(c.Name))));
            foreach (var row in _rows)
            {
                sb.AppendLine(string.Join(",", Reader.Columns.Select(c => Quote(GetText(row, c.Name)))));
            }
            return sb.ToString();
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Dates use the reader's DateTimeFormat when one is set; a column the row does not map is empty.
        /// </summary>
        private string GetText(Dictionary<string, object> row, string column)
        {
            if (!row.TryGetValue(column, out var value) || value == null)
                return string.Empty;

            if (value is DateTime date && !string.IsNullOrEmpty(Reader.DateTimeFormat))
                return date.ToString(Reader.DateTimeFormat, CultureInfo.CurrentCulture);

            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
