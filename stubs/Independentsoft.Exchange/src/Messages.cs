// Stand-in for Independentsoft.Exchange (commercial EWS client, not served by any package registry): mail messages
// of the local stand-in store (see Service.cs). Each message is an .eml file (RFC 822 headers, a blank line, then the
// body; a multipart body is split on its boundary, text/plain and text/html parts become the plain and HTML bodies,
// parts with a file name count as attachments). The item id is the base64 of the file's full path, as for .xml items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Independentsoft.Exchange
{
    public partial class Message
    {
        public Mailbox From { get; set; }
        public IList<Mailbox> ToRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> CcRecipients { get; set; } = new List<Mailbox>();
        public DateTime SentTime { get; set; }
        public bool HasAttachments { get; set; }
        public string InternetMessageId { get; set; }
        public int Size { get; set; }

        internal void LoadContent(string fileName)
        {
            ItemId = new ItemId(Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName)));
            using (var md5 = MD5.Create())
            {
                EntryId = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(fileName)));
            }
            CreatedTime = File.GetCreationTimeUtc(fileName);
            LastModifiedTime = File.GetLastWriteTimeUtc(fileName);
            Size = (int)new FileInfo(fileName).Length;

            var text = File.ReadAllText(fileName).Replace("\r\n", "\n");
            var headers = ReadHeaders(ref text);

            if (headers.TryGetValue("subject", out var subject)) Subject = DecodeWords(subject);
            if (headers.TryGetValue("from", out var from)) From = ParseAddresses(from).FirstOrDefault();
            if (headers.TryGetValue("to", out var to)) ToRecipients = ParseAddresses(to);
            if (headers.TryGetValue("cc", out var cc)) CcRecipients = ParseAddresses(cc);
            if (headers.TryGetValue("message-id", out var id)) InternetMessageId = id;
            if (headers.TryGetValue("date", out var date) && TryParseDate(date, out var sent)) SentTime = sent;
            if (headers.TryGetValue("keywords", out var keywords)) Categories = keywords;

            ReadPart(headers, text);
        }

        /// <summary>The headers up to the first blank line, keyed by lower-case name; folded lines are joined.</summary>
        private static Dictionary<string, string> ReadHeaders(ref string text)
        {
            var headers = new Dictionary<string, string>();
            var end = text.IndexOf("\n\n", StringComparison.Ordinal);
            var head = end < 0 ? text : text.Substring(0, end);
            text = end < 0 ? string.Empty : text.Substring(end + 2);

            string last = null;
            foreach (var line in head.Split('\n'))
            {
                if ((line.StartsWith(" ") || line.StartsWith("\t")) && last != null)
                {
                    headers[last] += " " + line.Trim();
                    continue;
                }
                var colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                last = line.Substring(0, colon).Trim().ToLowerInvariant();
                headers[last] = line.Substring(colon + 1).Trim();
            }
            return headers;
        }

        private void ReadPart(Dictionary<string, string> headers, string body)
        {
            headers.TryGetValue("content-type", out var contentType);
            contentType = contentType ?? "text/plain";
            headers.TryGetValue("content-disposition", out var disposition);

            if (contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                var boundary = Parameter(contentType, "boundary");
                if (boundary == null)
                    return;
                var parts = body.Split(new[] { "--" + boundary }, StringSplitOptions.None);
                // The text before the first boundary is the preamble; the part after the closing "--" is the epilogue.
                for (var i = 1; i < parts.Length; i++)
                {
                    if (parts[i].StartsWith("--"))
                        break;
                    var part = parts[i].TrimStart('\n');
                    ReadPart(ReadHeaders(ref part), part);
                }
                return;
            }

            if (Parameter(disposition ?? string.Empty, "filename") != null || Parameter(contentType, "name") != null
                || (disposition ?? string.Empty).StartsWith("attachment", StringComparison.OrdinalIgnoreCase))
            {
                HasAttachments = true;
                return;
            }

            headers.TryGetValue("content-transfer-encoding", out var transfer);
            var encoding = GetEncoding(Parameter(contentType, "charset"));
            string decoded;
            switch ((transfer ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "base64":
                    decoded = encoding.GetString(Convert.FromBase64String(body.Replace("\n", string.Empty)));
                    break;
                case "quoted-printable":
                    decoded = encoding.GetString(DecodeQuotedPrintable(body));
                    break;
                default:
                    decoded = body;
                    break;
            }
            decoded = decoded.TrimEnd('\n').Replace("\n", "\r\n");

            if (contentType.StartsWith("text/html", StringComparison.OrdinalIgnoreCase))
                BodyHtmlText = decoded;
            else if (contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase) && BodyPlainText == null)
                BodyPlainText = decoded;
        }

        private static string Parameter(string header, string name)
        {
            var match = Regex.Match(header, ";\\s*" + name + "\\s*=\\s*(\"([^\"]*)\"|[^;\\s]+)", RegexOptions.IgnoreCase);
            if (!match.Success)
                return null;
            return match.Groups[2].Success ? match.Groups[2].Value : match.Groups[1].Value;
        }

        private static Encoding GetEncoding(string charset)
        {
            try
            {
                return string.IsNullOrEmpty(charset) ? Encoding.ASCII : Encoding.GetEncoding(charset);
            }
            catch (ArgumentException)
            {
                return Encoding.ASCII;
            }
        }

        private static byte[] DecodeQuotedPrintable(string text)
        {
            var bytes = new List<byte>();
            text = text.Replace("=\n", string.Empty);
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(byte.Parse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
                }
            }
            return bytes.ToArray();
        }

        /// <summary>RFC 2047 encoded words (=?charset?B?...?= and =?charset?Q?...?=).</summary>
        private static string DecodeWords(string value)
        {
            return Regex.Replace(value, "=\\?([^?]+)\\?([BbQq])\\?([^?]*)\\?=", m =>
            {
                var encoding = GetEncoding(m.Groups[1].Value);
                var data = m.Groups[3].Value;
                return m.Groups[2].Value.ToUpperInvariant() == "B"
                    ? encoding.GetString(Convert.FromBase64String(data))
                    : encoding.GetString(DecodeQuotedPrintable(data.Replace('_', ' ')));
            });
        }

        private static IList<Mailbox> ParseAddresses(string value)
        {
            var list = new List<Mailbox>();
            if (string.IsNullOrWhiteSpace(value))
                return list;
            foreach (var address in new MailAddressCollection { DecodeWords(value) })
                list.Add(new Mailbox(address.Address) { Name = address.DisplayName });
            return list;
        }

        private static bool TryParseDate(string value, out DateTime date)
        {
            // RFC 822 dates: "Tue, 1 Dec 2026 10:00:00 +0000" (an optional "(UTC)" comment is dropped).
            value = Regex.Replace(value, "\\s*\\(.*\\)\\s*$", string.Empty);
            return DateTime.TryParseExact(value, new[] { "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm zzz" },
                CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date)
                || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date);
        }
    }

    public partial class Mailbox
    {
        public string Name { get; set; }
    }

    public static partial class MessagePropertyPath
    {
        public static readonly PropertyPath From = new PropertyPath("message:From");
        public static readonly PropertyPath ToRecipients = new PropertyPath("message:ToRecipients");
        public static readonly PropertyPath CcRecipients = new PropertyPath("message:CcRecipients");
        public static readonly PropertyPath InternetMessageId = new PropertyPath("message:InternetMessageId");
        public static readonly PropertyPath SentTime = new PropertyPath("message:SentTime");
        public static readonly PropertyPath HasAttachments = new PropertyPath("item:HasAttachments");
        public static readonly PropertyPath Size = new PropertyPath("item:Size");
    }

    public partial class Service
    {
        public Message GetMessage(ItemId itemId, IList<PropertyPath> propertyPaths) => (Message)GetItem(itemId);
    }
}
