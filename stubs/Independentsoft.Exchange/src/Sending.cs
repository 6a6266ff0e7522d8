// Stand-in for Independentsoft.Exchange (commercial EWS client, not served by any package registry): creating and
// sending messages in the local stand-in store (see Service.cs). CreateItem writes the message as a multipart .eml
// into the given folder of the signed-in mailbox, CreateAttachment adds a part to it, and Send moves it to that
// mailbox's SentItems and copies it into the Inbox of each recipient's mailbox folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Independentsoft.Exchange
{
    public enum BodyType
    {
        Text,
        Html
    }

    public class Body
    {
        public Body(string text, BodyType type)
        {
            Text = text;
            Type = type;
        }

        public string Text { get; private set; }
        public BodyType Type { get; private set; }
    }

    public partial class Message
    {
        public Body Body { get; set; }
    }

    public abstract class Attachment
    {
        public string Name { get; set; }
    }

    public class FileAttachment : Attachment
    {
        public FileAttachment(string name, byte[] content)
        {
            Name = name;
            Content = content;
        }

        public byte[] Content { get; private set; }
    }

    public partial class Service
    {
        /// <summary>
        /// Writes the message into the folder of the signed-in mailbox; the file name (a new guid) is also the
        /// MIME boundary, so attachments can be added to it later.
        /// </summary>
        public ItemId CreateItem(Item item, StandardFolder folder)
        {
            var message = (Message)item;
            var directory = GetStoreFolder(new StandardFolderId(folder));
            Directory.CreateDirectory(directory);
            var boundary = Guid.NewGuid().ToString("N");
            var fileName = Path.Combine(directory, boundary + ".eml");
            var from = Path.GetFileName(Path.GetDirectoryName(directory));

            var sb = new StringBuilder();
            sb.Append("From: ").Append(from).Append("\r\n");
            sb.Append("To: ").Append(string.Join(", ", message.ToRecipients.Select(m => m.EmailAddress))).Append("\r\n");
            if (message.CcRecipients.Count > 0)
                sb.Append("Cc: ").Append(string.Join(", ", message.CcRecipients.Select(m => m.EmailAddress))).Append("\r\n");
            sb.Append("Subject: =?utf-8?B?").Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(message.Subject ?? string.Empty))).Append("?=\r\n");
            sb.Append("Date: ").Append(DateTime.UtcNow.ToString("ddd, d MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("Message-ID: <").Append(boundary).Append("@").Append(_url.IsFile ? "localhost" : _url.Host).Append(">\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            sb.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
            sb.Append("--").Append(boundary).Append("\r\n");
            sb.Append(message.Body?.Type == BodyType.Html ? "Content-Type: text/html; charset=utf-8\r\n" : "Content-Type: text/plain; charset=utf-8\r\n");
            sb.Append("Content-Transfer-Encoding: 8bit\r\n\r\n");
            sb.Append(message.Body?.Text).Append("\r\n");
            sb.Append("--").Append(boundary).Append("--\r\n");
            File.WriteAllText(fileName, sb.ToString(), new UTF8Encoding(false));

            return new ItemId(Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName)));
        }

        /// <summary>Adds the attachment as a base64 part before the closing boundary of the stored message.</summary>
        public void CreateAttachment(Attachment attachment, ItemId parentItemId)
        {
            var fileName = GetItemFileName(parentItemId);
            var file = (FileAttachment)attachment;
            var close = "--" + Path.GetFileNameWithoutExtension(fileName) + "--";
            var text = File.ReadAllText(fileName);

            var part = new StringBuilder();
            part.Append("--").Append(Path.GetFileNameWithoutExtension(fileName)).Append("\r\n");
            part.Append("Content-Type: application/octet-stream; name=\"").Append(file.Name).Append("\"\r\n");
            part.Append("Content-Disposition: attachment; filename=\"").Append(file.Name).Append("\"\r\n");
            part.Append("Content-Transfer-Encoding: base64\r\n\r\n");
            part.Append(Convert.ToBase64String(file.Content, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");

            File.WriteAllText(fileName, text.Insert(text.LastIndexOf(close, StringComparison.Ordinal), part.ToString()), new UTF8Encoding(false));
        }

        /// <summary>Delivers the stored message to each recipient's Inbox and moves it to the SentItems folder.</summary>
        public void Send(ItemId itemId)
        {
            var fileName = GetItemFileName(itemId);
            var message = Message.Load(fileName);

            foreach (var recipient in message.ToRecipients.Concat(message.CcRecipients))
            {
                var inbox = GetStoreFolder(new StandardFolderId(StandardFolder.Inbox, recipient));
                Directory.CreateDirectory(inbox);
                File.Copy(fileName, Path.Combine(inbox, Path.GetFileName(fileName)), true);
            }

            var sent = GetStoreFolder(new StandardFolderId(StandardFolder.SentItems));
            Directory.CreateDirectory(sent);
            File.Move(fileName, Path.Combine(sent, Path.GetFileName(fileName)));
        }

        private static string GetItemFileName(ItemId itemId)
        {
            var fileName = Encoding.UTF8.GetString(Convert.FromBase64String(itemId.Id));
            if (!File.Exists(fileName))
                throw new ServiceRequestException("ErrorItemNotFound", "The specified object was not found in the store.");
            return fileName;
        }
    }
}
