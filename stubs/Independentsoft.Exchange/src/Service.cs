// Stand-in for Independentsoft.Exchange (commercial EWS client, not served by any package registry).
// Service reads a local stand-in store instead of an Exchange server: a folder per mailbox holding one
// folder per standard folder (e.g. Inbox) with one .eml file per message. The store root is the path of a
// file:// ExchangeUrl, else the EXCHANGE_STANDIN_STORE environment variable, else
// %TEMP%/Independentsoft.Exchange; below it, the URL host and then the mailbox (or the user name).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace Independentsoft.Exchange
{
    public partial class Service
    {
        private readonly Uri _url;
        private readonly NetworkCredential _credential;

        public Service(string url, ICredentials credentials)
        {
            _url = new Uri(url);
            _credential = credentials?.GetCredential(_url, "Basic");
        }

        /// <summary>
        /// The folder of the stand-in store that holds the mailbox of the given folder id.
        /// </summary>
        private string GetStoreFolder(FolderId folderId)
        {
            string root;
            if (_url.IsFile)
            {
                root = _url.LocalPath;
            }
            else
            {
                var baseRoot = Environment.GetEnvironmentVariable("EXCHANGE_STANDIN_STORE");
                if (string.IsNullOrEmpty(baseRoot))
                    baseRoot = Path.Combine(Path.GetTempPath(), "Independentsoft.Exchange");
                root = Path.Combine(baseRoot, _url.Host);
            }

            var standard = folderId as StandardFolderId;
            var mailbox = standard?.Mailbox?.EmailAddress;
            if (string.IsNullOrEmpty(mailbox))
                mailbox = string.IsNullOrEmpty(_credential?.UserName) ? Environment.UserName : _credential.UserName;

            return Path.Combine(root, mailbox, (standard?.Folder ?? StandardFolder.Inbox).ToString());
        }

        /// <summary>
        /// The messages of the folder that match the restriction, ordered by the sort fields.
        /// A folder that does not exist in the store is answered as ErrorFolderNotFound.
        /// </summary>
        public FindItemResponse FindItem(FolderId folderId, IList<PropertyPath> sortFields, Restriction restriction)
        {
            var folder = GetStoreFolder(folderId);
            if (!Directory.Exists(folder))
                throw new WebException($"ErrorFolderNotFound: {folder}", WebExceptionStatus.ProtocolError);

            IEnumerable<Item> items = Directory.GetFiles(folder, "*.eml").Select(Message.Load).Cast<Item>().Concat(LoadItems(folder));

            if (restriction != null)
                items = items.Where(restriction.IsMatch);

            foreach (var field in (sortFields ?? new List<PropertyPath>()).Reverse())
                items = items.OrderBy(m => m.GetValue(field));

            return new FindItemResponse(items.ToList());
        }
    }

    public class FindItemResponse
    {
        public FindItemResponse(IList<Item> items)
        {
            Items = items;
        }

        public IList<Item> Items { get; private set; }
    }

    public partial class Item
    {
        internal virtual object GetValue(PropertyPath path) => GetPropertyValue(path);
    }

    public partial class Message : Item
    {
        public DateTime ReceivedTime { get; set; }

        internal override object GetValue(PropertyPath path) => path == MessagePropertyPath.ReceivedTime ? (object)ReceivedTime : base.GetValue(path);

        /// <summary>
        /// Reads the Date header of an .eml file; without a Date header the file's
        /// write time is the received time.
        /// </summary>
        internal static Message Load(string fileName)
        {
            var message = new Message { ReceivedTime = File.GetLastWriteTime(fileName) };
            foreach (var line in File.ReadLines(fileName))
            {
                if (line.Length == 0)
                    break;
                var colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                var name = line.Substring(0, colon).Trim();
                var value = line.Substring(colon + 1).Trim();
                if (name.Equals("Date", StringComparison.OrdinalIgnoreCase) && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    message.ReceivedTime = date;
            }
            message.LoadContent(fileName);
            return message;
        }
    }

    public class PropertyPath
    {
        public PropertyPath(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static partial class MessagePropertyPath
    {
        public static readonly PropertyPath ReceivedTime = new PropertyPath("message:ReceivedTime");
    }

    public abstract class Restriction
    {
        internal abstract bool IsMatch(Item item);
    }

    public class IsGreaterThanOrEqualTo : Restriction
    {
        private readonly PropertyPath _path;
        private readonly DateTime _value;

        public IsGreaterThanOrEqualTo(PropertyPath path, DateTime value)
        {
            _path = path;
            _value = value;
        }

        internal override bool IsMatch(Item item) => item.GetValue(_path) is DateTime d && d >= _value;
    }

    public enum StandardFolder
    {
        Inbox,
        SentItems,
        Drafts,
        DeletedItems,
        Contacts,
        Calendar,
        Tasks
    }

    public partial class Mailbox
    {
        public Mailbox(string emailAddress)
        {
            EmailAddress = emailAddress;
        }

        public string EmailAddress { get; private set; }
    }

    public abstract class FolderId
    {
    }

    public class StandardFolderId : FolderId
    {
        public StandardFolderId(StandardFolder folder)
        {
            Folder = folder;
        }

        public StandardFolderId(StandardFolder folder, Mailbox mailbox)
        {
            Folder = folder;
            Mailbox = mailbox;
        }

        public StandardFolder Folder { get; private set; }

        public Mailbox Mailbox { get; private set; }
    }
}
