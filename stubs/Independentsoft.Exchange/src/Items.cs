// Stand-in for Independentsoft.Exchange (commercial EWS client, not served by any package registry): contacts,
// appointments and tasks of the local stand-in store (see Service.cs). Each item is an .xml file in the mailbox's
// standard folder (Contacts, Calendar, Tasks) whose root element names the item type (Contact, Appointment, Task)
// and whose child elements hold its properties by name; attendee lists hold one <Attendee> per address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Independentsoft.Exchange
{
    public partial class Item
    {
        public ItemId ItemId { get; set; }
        public string EntryId { get; set; }
        public string Subject { get; set; }
        public string Sensitivity { get; set; }
        public string Categories { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastModifiedTime { get; set; }
        public string LastModifierName { get; set; }
        public string BodyHtmlText { get; set; }
        public string BodyPlainText { get; set; }
        public bool IsPrivate { get; set; }
        public ExtendedPropertyCollection ExtendedProperties { get; } = new ExtendedPropertyCollection();

        /// <summary>The value of the property the path names (the part after the colon), null when the item has none.</summary>
        internal object GetPropertyValue(PropertyPath path)
        {
            var name = path.Name.Substring(path.Name.IndexOf(':') + 1);
            return GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(this, null);
        }
    }

    public class Contact : Item
    {
        public string AssistantName { get; set; }
        public string AssistantPhone { get; set; }
        public DateTime Birthday { get; set; }
        public string BusinessAddress { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessFax { get; set; }
        public string BusinessHomePage { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessPhone2 { get; set; }
        public string CallbackPhone { get; set; }
        public string CarPhone { get; set; }
        public string CompanyName { get; set; }
        public string CompanyPhone { get; set; }
        public string CompleteName { get; set; }
        public string Department { get; set; }
        public string Email1Address { get; set; }
        public string Email1DisplayAs { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email1Type { get; set; }
        public string Email2Address { get; set; }
        public string Email2DisplayAs { get; set; }
        public string Email2DisplayName { get; set; }
        public string Email2Type { get; set; }
        public string Email3Address { get; set; }
        public string Email3DisplayAs { get; set; }
        public string Email3DisplayName { get; set; }
        public string Email3Type { get; set; }
        public string FileAs { get; set; }
        public string FileAsMapping { get; set; }
        public string Gender { get; set; }
        public string Generation { get; set; }
        public string GivenName { get; set; }
        public bool HasPicture { get; set; }
        public string HomeAddress { get; set; }
        public string HomeAddressCity { get; set; }
        public string HomeAddressCountry { get; set; }
        public string HomeAddressPostalCode { get; set; }
        public string HomeAddressState { get; set; }
        public string HomeAddressStreet { get; set; }
        public string HomeFax { get; set; }
        public string HomePhone { get; set; }
        public string HomePhone2 { get; set; }
        public string Initials { get; set; }
        public string InstantMessengerAddress1 { get; set; }
        public string InstantMessengerAddress2 { get; set; }
        public string InstantMessengerAddress3 { get; set; }
        public string Isdn { get; set; }
        public string JobTitle { get; set; }
        public string Manager { get; set; }
        public string MiddleName { get; set; }
        public string Mileage { get; set; }
        public string MobilePhone { get; set; }
        public string Nickname { get; set; }
        public string OfficeLocation { get; set; }
        public string OtherAddress { get; set; }
        public string OtherAddressCity { get; set; }
        public string OtherAddressCountry { get; set; }
        public string OtherAddressPostalCode { get; set; }
        public string OtherAddressState { get; set; }
        public string OtherAddressStreet { get; set; }
        public string OtherFax { get; set; }
        public string OtherPhone { get; set; }
        public string Pager { get; set; }
        public string PrimaryPhone { get; set; }
        public string Profession { get; set; }
        public string RadioPhone { get; set; }
        public string SelectedMailingAddress { get; set; }
        public string SpouseName { get; set; }
        public string Surname { get; set; }
        public string Telex { get; set; }
        public string Title { get; set; }
        public string TtyTddPhone { get; set; }
        public DateTime WeddingAnniversary { get; set; }
    }

    public class Appointment : Item
    {
        public DateTime StartTime { get; set; }
        public TimeZoneDefinition StartTimeZone { get; set; }
        public DateTime EndTime { get; set; }
        public TimeZoneDefinition EndTimeZone { get; set; }
        public string Importance { get; set; }
        public string BusyStatus { get; set; }
        public Mailbox Organizer { get; set; }
        public IList<Attendee> RequiredAttendees { get; set; }
        public IList<Attendee> OptionalAttendees { get; set; }
        public IList<Attendee> Resources { get; set; }
        public string Priority { get; set; }
        public string Location { get; set; }
        public bool IsAllDayEvent { get; set; }
        public string TimeZone { get; set; }
    }

    public class Task : Item
    {
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime CompleteDate { get; set; }
        public double PercentComplete { get; set; }
        public string Priority { get; set; }
        public int ActualWork { get; set; }
        public int TotalWork { get; set; }
        public string Status { get; set; }
        public bool IsComplete { get; set; }
        public string BillingInformation { get; set; }
        public string Mileage { get; set; }
    }

    public class ItemPropertyPath
    {
        public static readonly PropertyPath ItemId = new PropertyPath("item:ItemId");
        public static readonly PropertyPath EntryId = new PropertyPath("item:EntryId");
        public static readonly PropertyPath Subject = new PropertyPath("item:Subject");
        public static readonly PropertyPath Sensitivity = new PropertyPath("item:Sensitivity");
        public static readonly PropertyPath Categories = new PropertyPath("item:Categories");
        public static readonly PropertyPath CreatedTime = new PropertyPath("item:CreatedTime");
        public static readonly PropertyPath LastModifiedTime = new PropertyPath("item:LastModifiedTime");
        public static readonly PropertyPath LastModifierName = new PropertyPath("item:LastModifierName");
        public static readonly PropertyPath BodyHtmlText = new PropertyPath("item:BodyHtmlText");
        public static readonly PropertyPath BodyPlainText = new PropertyPath("item:BodyPlainText");
        public static readonly PropertyPath IsPrivate = new PropertyPath("item:IsPrivate");
    }
    public class ContactPropertyPath : ItemPropertyPath
    {
        public static readonly PropertyPath AssistantName = new PropertyPath("contacts:AssistantName");
        public static readonly PropertyPath AssistantPhone = new PropertyPath("contacts:AssistantPhone");
        public static readonly PropertyPath Birthday = new PropertyPath("contacts:Birthday");
        public static readonly PropertyPath BusinessAddress = new PropertyPath("contacts:BusinessAddress");
        public static readonly PropertyPath BusinessAddressCity = new PropertyPath("contacts:BusinessAddressCity");
        public static readonly PropertyPath BusinessAddressCountry = new PropertyPath("contacts:BusinessAddressCountry");
        public static readonly PropertyPath BusinessAddressPostalCode = new PropertyPath("contacts:BusinessAddressPostalCode");
        public static readonly PropertyPath BusinessAddressState = new PropertyPath("contacts:BusinessAddressState");
        public static readonly PropertyPath BusinessAddressStreet = new PropertyPath("contacts:BusinessAddressStreet");
        public static readonly PropertyPath BusinessFax = new PropertyPath("contacts:BusinessFax");
        public static readonly PropertyPath BusinessHomePage = new PropertyPath("contacts:BusinessHomePage");
        public static readonly PropertyPath BusinessPhone = new PropertyPath("contacts:BusinessPhone");
        public static readonly PropertyPath BusinessPhone2 = new PropertyPath("contacts:BusinessPhone2");
        public static readonly PropertyPath CallbackPhone = new PropertyPath("contacts:CallbackPhone");
        public static readonly PropertyPath CarPhone = new PropertyPath("contacts:CarPhone");
        public static readonly PropertyPath CompanyName = new PropertyPath("contacts:CompanyName");
        public static readonly PropertyPath CompanyPhone = new PropertyPath("contacts:CompanyPhone");
        public static readonly PropertyPath CompleteName = new PropertyPath("contacts:CompleteName");
        public static readonly PropertyPath Department = new PropertyPath("contacts:Department");
        public static readonly PropertyPath Email1Address = new PropertyPath("contacts:Email1Address");
        public static readonly PropertyPath Email1DisplayAs = new PropertyPath("contacts:Email1DisplayAs");
        public static readonly PropertyPath Email1DisplayName = new PropertyPath("contacts:Email1DisplayName");
        public static readonly PropertyPath Email1Type = new PropertyPath("contacts:Email1Type");
        public static readonly PropertyPath Email2Address = new PropertyPath("contacts:Email2Address");
        public static readonly PropertyPath Email2DisplayAs = new PropertyPath("contacts:Email2DisplayAs");
        public static readonly PropertyPath Email2DisplayName = new PropertyPath("contacts:Email2DisplayName");
        public static readonly PropertyPath Email2Type = new PropertyPath("contacts:Email2Type");
        public static readonly PropertyPath Email3Address = new PropertyPath("contacts:Email3Address");
        public static readonly PropertyPath Email3DisplayAs = new PropertyPath("contacts:Email3DisplayAs");
        public static readonly PropertyPath Email3DisplayName = new PropertyPath("contacts:Email3DisplayName");
        public static readonly PropertyPath Email3Type = new PropertyPath("contacts:Email3Type");
        public static readonly PropertyPath FileAs = new PropertyPath("contacts:FileAs");
        public static readonly PropertyPath FileAsMapping = new PropertyPath("contacts:FileAsMapping");
        public static readonly PropertyPath Gender = new PropertyPath("contacts:Gender");
        public static readonly PropertyPath Generation = new PropertyPath("contacts:Generation");
        public static readonly PropertyPath GivenName = new PropertyPath("contacts:GivenName");
        public static readonly PropertyPath HasPicture = new PropertyPath("contacts:HasPicture");
        public static readonly PropertyPath HomeAddress = new PropertyPath("contacts:HomeAddress");
        public static readonly PropertyPath HomeAddressCity = new PropertyPath("contacts:HomeAddressCity");
        public static readonly PropertyPath HomeAddressCountry = new PropertyPath("contacts:HomeAddressCountry");
        public static readonly PropertyPath HomeAddressPostalCode = new PropertyPath("contacts:HomeAddressPostalCode");
        public static readonly PropertyPath HomeAddressState = new PropertyPath("contacts:HomeAddressState");
        public static readonly PropertyPath HomeAddressStreet = new PropertyPath("contacts:HomeAddressStreet");
        public static readonly PropertyPath HomeFax = new PropertyPath("contacts:HomeFax");
        public static readonly PropertyPath HomePhone = new PropertyPath("contacts:HomePhone");
        public static readonly PropertyPath HomePhone2 = new PropertyPath("contacts:HomePhone2");
        public static readonly PropertyPath Initials = new PropertyPath("contacts:Initials");
        public static readonly PropertyPath InstantMessengerAddress1 = new PropertyPath("contacts:InstantMessengerAddress1");
        public static readonly PropertyPath InstantMessengerAddress2 = new PropertyPath("contacts:InstantMessengerAddress2");
        public static readonly PropertyPath InstantMessengerAddress3 = new PropertyPath("contacts:InstantMessengerAddress3");
        public static readonly PropertyPath Isdn = new PropertyPath("contacts:Isdn");
        public static readonly PropertyPath JobTitle = new PropertyPath("contacts:JobTitle");
        public static readonly PropertyPath Manager = new PropertyPath("contacts:Manager");
        public static readonly PropertyPath MiddleName = new PropertyPath("contacts:MiddleName");
        public static readonly PropertyPath Mileage = new PropertyPath("contacts:Mileage");
        public static readonly PropertyPath MobilePhone = new PropertyPath("contacts:MobilePhone");
        public static readonly PropertyPath Nickname = new PropertyPath("contacts:Nickname");
        public static readonly PropertyPath OfficeLocation = new PropertyPath("contacts:OfficeLocation");
        public static readonly PropertyPath OtherAddress = new PropertyPath("contacts:OtherAddress");
        public static readonly PropertyPath OtherAddressCity = new PropertyPath("contacts:OtherAddressCity");
        public static readonly PropertyPath OtherAddressCountry = new PropertyPath("contacts:OtherAddressCountry");
        public static readonly PropertyPath OtherAddressPostalCode = new PropertyPath("contacts:OtherAddressPostalCode");
        public static readonly PropertyPath OtherAddressState = new PropertyPath("contacts:OtherAddressState");
        public static readonly PropertyPath OtherAddressStreet = new PropertyPath("contacts:OtherAddressStreet");
        public static readonly PropertyPath OtherFax = new PropertyPath("contacts:OtherFax");
        public static readonly PropertyPath OtherPhone = new PropertyPath("contacts:OtherPhone");
        public static readonly PropertyPath Pager = new PropertyPath("contacts:Pager");
        public static readonly PropertyPath PrimaryPhone = new PropertyPath("contacts:PrimaryPhone");
        public static readonly PropertyPath Profession = new PropertyPath("contacts:Profession");
        public static readonly PropertyPath RadioPhone = new PropertyPath("contacts:RadioPhone");
        public static readonly PropertyPath SelectedMailingAddress = new PropertyPath("contacts:SelectedMailingAddress");
        public static readonly PropertyPath SpouseName = new PropertyPath("contacts:SpouseName");
        public static readonly PropertyPath Surname = new PropertyPath("contacts:Surname");
        public static readonly PropertyPath Telex = new PropertyPath("contacts:Telex");
        public static readonly PropertyPath Title = new PropertyPath("contacts:Title");
        public static readonly PropertyPath TtyTddPhone = new PropertyPath("contacts:TtyTddPhone");
        public static readonly PropertyPath WeddingAnniversary = new PropertyPath("contacts:WeddingAnniversary");
    }
    public class AppointmentPropertyPath : ItemPropertyPath
    {
        public static readonly PropertyPath StartTime = new PropertyPath("calendar:StartTime");
        public static readonly PropertyPath StartTimeZone = new PropertyPath("calendar:StartTimeZone");
        public static readonly PropertyPath EndTime = new PropertyPath("calendar:EndTime");
        public static readonly PropertyPath EndTimeZone = new PropertyPath("calendar:EndTimeZone");
        public static readonly PropertyPath Importance = new PropertyPath("calendar:Importance");
        public static readonly PropertyPath BusyStatus = new PropertyPath("calendar:BusyStatus");
        public static readonly PropertyPath Organizer = new PropertyPath("calendar:Organizer");
        public static readonly PropertyPath RequiredAttendees = new PropertyPath("calendar:RequiredAttendees");
        public static readonly PropertyPath OptionalAttendees = new PropertyPath("calendar:OptionalAttendees");
        public static readonly PropertyPath Resources = new PropertyPath("calendar:Resources");
        public static readonly PropertyPath Priority = new PropertyPath("calendar:Priority");
        public static readonly PropertyPath Location = new PropertyPath("calendar:Location");
        public static readonly PropertyPath IsAllDayEvent = new PropertyPath("calendar:IsAllDayEvent");
        public static readonly PropertyPath TimeZone = new PropertyPath("calendar:TimeZone");
    }
    public class TaskPropertyPath : ItemPropertyPath
    {
        public static readonly PropertyPath StartDate = new PropertyPath("task:StartDate");
        public static readonly PropertyPath DueDate = new PropertyPath("task:DueDate");
        public static readonly PropertyPath CompleteDate = new PropertyPath("task:CompleteDate");
        public static readonly PropertyPath PercentComplete = new PropertyPath("task:PercentComplete");
        public static readonly PropertyPath Priority = new PropertyPath("task:Priority");
        public static readonly PropertyPath ActualWork = new PropertyPath("task:ActualWork");
        public static readonly PropertyPath TotalWork = new PropertyPath("task:TotalWork");
        public static readonly PropertyPath Status = new PropertyPath("task:Status");
        public static readonly PropertyPath IsComplete = new PropertyPath("task:IsComplete");
        public static readonly PropertyPath BillingInformation = new PropertyPath("task:BillingInformation");
        public static readonly PropertyPath Mileage = new PropertyPath("task:Mileage");
    }
    /// <summary>MAPI properties read as extended properties: the HTML body (base64 of its UTF-8 bytes) and the plain body.</summary>
    public static class MapiPropertyTag
    {
        public static readonly PropertyPath PR_HTML = new PropertyPath("mapi:PR_HTML");
        public static readonly PropertyPath PR_BODY = new PropertyPath("mapi:PR_BODY");
    }

    public class ExtendedProperty
    {
        public ExtendedProperty(PropertyPath path, string value)
        {
            Path = path;
            Value = value;
        }

        public PropertyPath Path { get; private set; }
        public string Value { get; private set; }
    }

    public class ExtendedPropertyCollection : List<ExtendedProperty>
    {
        /// <summary>The extended property with the path's name, null when the item has none.</summary>
        public ExtendedProperty this[PropertyPath path] => this.FirstOrDefault(p => p.Path.Name == path.Name);
    }

    public class ItemId : IComparable
    {
        public ItemId(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        public int CompareTo(object obj) => string.CompareOrdinal(Id, (obj as ItemId)?.Id);
    }

    public class TimeZoneDefinition
    {
        public TimeZoneDefinition(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public class Attendee
    {
        public Attendee(Mailbox mailbox)
        {
            Mailbox = mailbox;
        }

        public Mailbox Mailbox { get; private set; }
    }

    public partial class Mailbox
    {
        public string OriginalDisplayName { get; set; }
    }

    public class Identity
    {
        public Identity(string primarySmtpAddress)
        {
            PrimarySmtpAddress = primarySmtpAddress;
        }

        public string PrimarySmtpAddress { get; private set; }
    }

    public class Resolution
    {
        public Resolution(Mailbox mailbox)
        {
            Mailbox = mailbox;
        }

        public Mailbox Mailbox { get; private set; }
    }

    public class ResolveNamesResponse
    {
        public ResolveNamesResponse(IList<Resolution> resolutions)
        {
            Resolutions = resolutions;
        }

        public IList<Resolution> Resolutions { get; private set; }
    }

    public class Folder
    {
        public Folder(FolderId folderId)
        {
            FolderId = folderId;
        }

        public FolderId FolderId { get; private set; }
    }

    public class FolderInfoResponse
    {
        public FolderInfoResponse(IList<Folder> folders)
        {
            Folders = folders;
        }

        public IList<Folder> Folders { get; private set; }
    }

    public enum RequestServerVersion
    {
        Exchange2007,
        Exchange2010,
        Exchange2013,
        OutlookOffice365
    }

    public class OAuthToken
    {
        public OAuthToken(string accessToken, string refreshToken, DateTime expiresOn)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresOn = expiresOn;
        }

        public string AccessToken { get; private set; }
        public string RefreshToken { get; private set; }
        public DateTime ExpiresOn { get; private set; }
    }

    /// <summary>An error answered by the service, with its EWS fault code.</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string faultCode, string faultString) : base(faultString)
        {
            // A fault the service answered (COR_E_SYSTEM), not a failure to reach or process the request.
            HResult = -2146233087;
            FaultCode = faultCode;
            FaultString = faultString;
        }

        public string FaultCode { get; private set; }
        public string FaultString { get; private set; }
    }

    /// <summary>A paging view over a folder's items.</summary>
    public abstract class View
    {
        internal virtual bool IsMatch(Item item) => true;
    }

    public class ContactsView : View
    {
    }

    /// <summary>Appointments that start and end within the window.</summary>
    public class CalendarView : View
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }

        internal override bool IsMatch(Item item) => item is Appointment a && a.StartTime >= StartDate && a.EndTime <= EndDate;
    }

    public class IsEqualTo : Restriction
    {
        private readonly PropertyPath _path;
        private readonly string _value;

        public IsEqualTo(PropertyPath path, string value)
        {
            _path = path;
            _value = value;
        }

        /// <summary>Categories hold a comma-separated list: a match is any one category equal to the value.</summary>
        internal override bool IsMatch(Item item)
        {
            var value = Convert.ToString(item.GetValue(_path), CultureInfo.InvariantCulture);
            if (_path.Name == ItemPropertyPath.Categories.Name)
                return (value ?? string.Empty).Split(',').Any(c => c.Trim() == _value);
            return value == _value;
        }
    }

    public class IsLessThanOrEqualTo : Restriction
    {
        private readonly PropertyPath _path;
        private readonly DateTime _value;

        public IsLessThanOrEqualTo(PropertyPath path, DateTime value)
        {
            _path = path;
            _value = value;
        }

        internal override bool IsMatch(Item item) => item.GetValue(_path) is DateTime d && d <= _value;
    }

    public class And : Restriction
    {
        private readonly Restriction[] _restrictions;

        public And(params Restriction[] restrictions)
        {
            _restrictions = restrictions;
        }

        internal override bool IsMatch(Item item) => _restrictions.All(r => r.IsMatch(item));
    }

    public partial class Service
    {
        public Service(string url)
        {
            _url = new Uri(url);
        }

        public RequestServerVersion RequestServerVersion { get; set; }
        public CookieContainer CookieContainer { get; set; }
        public string ClientId { get; set; }
        public string Tenant { get; set; }
        public string ClientSecret { get; set; }
        public OAuthToken OAuthToken { get; set; }
        public Identity ExchangeImpersonation { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Stand-in sign-in: the local store needs no sign-in service, so a client that gives a client id and secret
        /// gets a new random token valid for an hour.
        /// </summary>
        public OAuthToken GetOAuthTokenWithClientSecret(string clientSecret)
        {
            if (string.IsNullOrEmpty(ClientId) || string.IsNullOrEmpty(clientSecret))
                throw new ServiceRequestException("invalid_client", "A client id and secret are required.");

            return new OAuthToken(Guid.NewGuid().ToString("N"), null, DateTime.UtcNow.AddHours(1));
        }

        /// <summary>A name resolves when the store holds a mailbox folder of that name.</summary>
        public ResolveNamesResponse ResolveNames(string name)
        {
            var resolutions = new List<Resolution>();
            var mailbox = new Mailbox(name);
            if (Directory.Exists(Path.GetDirectoryName(GetStoreFolder(new StandardFolderId(StandardFolder.Inbox, mailbox)))))
                resolutions.Add(new Resolution(mailbox) );
            return new ResolveNamesResponse(resolutions);
        }

        public IList<FolderInfoResponse> GetFolders(IList<FolderId> folderIds)
        {
            return folderIds.Select(f => new FolderInfoResponse(Directory.Exists(GetStoreFolder(f)) ? new List<Folder> { new Folder(f) } : new List<Folder>())).ToList();
        }

        public FindItemResponse FindItem(FolderId folderId, IList<PropertyPath> propertyPaths)
        {
            return FindItem(folderId, propertyPaths, (View)null);
        }

        public FindItemResponse FindItem(FolderId folderId, IList<PropertyPath> propertyPaths, View view)
        {
            var folder = GetStoreFolder(folderId);
            if (!Directory.Exists(folder))
                throw new ServiceRequestException("ErrorFolderNotFound", $"The folder {folder} does not exist.");

            return new FindItemResponse(Directory.GetFiles(folder, "*.eml").Select(Message.Load).Cast<Item>().Concat(LoadItems(folder)).Where(i => view == null || view.IsMatch(i)).ToList());
        }

        public Appointment GetAppointment(ItemId itemId, IList<PropertyPath> propertyPaths) => (Appointment)GetItem(itemId);

        public Task GetTask(ItemId itemId, IList<PropertyPath> propertyPaths) => (Task)GetItem(itemId);

        /// <summary>The item id is the base64 of the item file's full path in the store.</summary>
        private Item GetItem(ItemId itemId)
        {
            var fileName = Encoding.UTF8.GetString(Convert.FromBase64String(itemId.Id));
            if (!File.Exists(fileName))
                throw new ServiceRequestException("ErrorItemNotFound", "The specified object was not found in the store.");
            if (fileName.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
                return Message.Load(fileName);
            return LoadItem(fileName);
        }

        private static IEnumerable<Item> LoadItems(string folder)
        {
            return Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).Select(LoadItem);
        }

        private static Item LoadItem(string fileName)
        {
            var root = XDocument.Load(fileName).Root;
            Item item;
            switch (root.Name.LocalName)
            {
                case "Contact": item = new Contact(); break;
                case "Appointment": item = new Appointment(); break;
                case "Task": item = new Task(); break;
                default: throw new ServiceRequestException("ErrorInvalidItem", $"Unknown item type {root.Name.LocalName} in {fileName}.");
            }

            item.ItemId = new ItemId(Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName)));
            using (var md5 = MD5.Create())
            {
                item.EntryId = Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(fileName)));
            }
            item.CreatedTime = File.GetCreationTimeUtc(fileName);
            item.LastModifiedTime = File.GetLastWriteTimeUtc(fileName);

            foreach (var element in root.Elements())
            {
                var property = item.GetType().GetProperty(element.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                    throw new ServiceRequestException("ErrorInvalidPropertyRequest", $"{root.Name.LocalName} has no property {element.Name.LocalName} ({fileName}).");

                property.SetValue(item, ParseValue(property.PropertyType, element), null);
            }

            if (item.BodyHtmlText != null)
                item.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_HTML, Convert.ToBase64String(Encoding.UTF8.GetBytes(item.BodyHtmlText))));
            if (item.BodyPlainText != null)
                item.ExtendedProperties.Add(new ExtendedProperty(MapiPropertyTag.PR_BODY, item.BodyPlainText));

            return item;
        }

        private static object ParseValue(Type type, XElement element)
        {
            var text = element.Value;
            if (type == typeof(string)) return text;
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(double)) return double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(TimeZoneDefinition)) return new TimeZoneDefinition(text);
            if (type == typeof(Mailbox)) return new Mailbox(text);
            if (type == typeof(IList<Attendee>)) return element.Elements("Attendee").Select(a => new Attendee(new Mailbox(a.Value))).ToList();
            throw new NotSupportedException(type.FullName);
        }
    }
}
