/*
 * Wraps a SharePointDataSourceReader so that its connection and settings values can be shown and
 * edited in a property grid, alongside a connection library key. Each property reads and writes
 * the wrapped reader directly through _reader, the field from the base view, so this class keeps
 * no state of its own. Attributes only control how the grid groups, labels and locks each value.
 * GetLists and GetViews forward list and view lookups to the same reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.MSSharePointOnline
{
    /// <summary>
    /// The reader passed to the constructor goes to the base class, and every member below works on
    /// that one instance, so changes made through the grid land on the reader at once.
    /// </summary>
    public class SharePointDataSourceReaderWithRegistry : DataReaderRegistryView<SharePointDataSourceReader>
    {
        /// <summary>
        /// The registry connection to load this provider from.
        /// </summary>
        [Category("Connection.Library"),
        Description("Key Name of the Item in the Connection Library"),
        DisplayName("Key")]
        public string RegistryKey
        {
            // Nothing is cached here, so setting the key updates the reader straight away and
            // reading it always returns the reader's current value.
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        /// <summary>
        /// ReadOnly(true) only stops editing in the grid; the setter is still public, so code can
        /// change the Url.
        /// </summary>
        [
        ReadOnly(true),
        Category("Connection"),
        Description("The Url used to Connect to SharePoint.")
        ]
        public string SharePointUrl
        {
            get { return _reader.SharePointUrl; }
            set { _reader.SharePointUrl = value; }
        }

        /// <summary>
        /// When the reader has no OAuth2 settings, the null-conditional makes this property and
        /// OAuth2ClientId return null rather than throw, so the grid shows them empty.
        /// </summary>
        [Category("Authentication.OAuth2"), Description("OAuth2 connection Credentials"),DisplayName("Mode") ]
        public string OAuth2Mode => _reader.OAuth2?.Mode.ToString();

        [Category("Authentication.OAuth2"), Description("OAuth2 connection Credentials"), DisplayName("ClientID") ]
        public string OAuth2ClientId => _reader.OAuth2?.ClientId;

        /// <summary>
        /// There is no setter, so the username can only be shown here, never changed through this
        /// view.
        /// </summary>
        [
        Category("Authentication"),
        Description("The username used to connect to SharePoint Online.")
        ]
        public string Username => _reader.Username;

        /// <summary>
        /// The named type converter decides how the list name is shown and edited in the grid; the
        /// value itself is forwarded unchanged.
        /// </summary>
        [
        Category("Connection"),
        Description("The name of the List in SharePoint."),
        ProviderCacheSetting(Name = "SharePointOnline.List"),
        TypeConverter(typeof(TypeConverters.ListTypeConverter))
        ]
        public string ListName
        {
            get { return _reader.ListName; }
            set { _reader.ListName = value; }
        }

        [
        Category("Connection"),
        Description("The name of the View in SharePoint."),
        ProviderCacheSetting(Name = "SharePointOnline.View"),
        TypeConverter(typeof(TypeConverters.ViewTypeConverter))
        ]
        public string ListView
        {
            get { return _reader.ListView; }
            set { _reader.ListView = value; }
        }

        /// <summary>
        /// The multi-line editor gives room for a long CAML query; the text goes to the reader as
        /// typed, with no parsing or checks here.
        /// </summary>
        [
        Category("Connection"),
        Description("Override the View Filter with a CAML Query."),
        Editor(typeof(MultiLineEditor), typeof(UITypeEditor))
        ]
        public string ListViewCamlQuery
        {
            get { return _reader.ListViewCamlQuery; }
            set { _reader.ListViewCamlQuery = value; }
        }

        [
            ReadOnly(true),
            Category("Connection"),
            Description("SharePoint Document Library.")
        ]
        public bool IsDocumentLibrary
        {
            get { return this._reader.IsDocumentLibrary; }
            set { this._reader.IsDocumentLibrary = value; }
        }

        [
            ReadOnly(true),
            Category("Connection"),
            Description("SharePoint Library Root Folder.")
        ]
        public string RootFolder
        {
            get { return this._reader.RootFolder; }
            set { this._reader.RootFolder = value; }
        }

        [
            ReadOnly(true),
            Category("Connection"),
            Description("SharePoint Library Folder.")
        ]
        public string ListFolder
        {
            get { return this._reader.ListFolder; }
            set { this._reader.ListFolder = value; }
        }

        /// <summary>
        /// No range check is made here, so any int, including zero or a negative number, reaches
        /// the reader as given.
        /// </summary>
        [
        Category("Settings"),
        Description("The number of items that are sent to the SharePoint Server on each Http request.")
        ]
        public int UpdateBatchSize
        {
            get { return _reader.UpdateBatchSize; }
            set { _reader.UpdateBatchSize = value; }
        }

        /// <summary>
        /// As with UpdateBatchSize, the limit is forwarded without validation.
        /// </summary>
        [
        Category("Settings"),
        Description("The number of items that are returned from the SharePoint Server on each Http request.")
        ]
        public int QueryLimit
        {
            get { return _reader.QueryLimit; }
            set { _reader.QueryLimit = value; }
        }

        [Category("Settings"),Description("Cleans the values returned from SharePoint Lookup Columns.")]
        public bool TidyLookupData {
            get { return this._reader.TidyLookupData; }
            set { this._reader.TidyLookupData = value; }
        }

        [Category("Settings"), Description("On update of Document Library post file and Metadata.")]
        public LibraryUpdateBehaviour DocumentLibraryUpdateBehaviour {
            get { return this._reader.DocumentLibraryUpdateBehaviour; }
            set { this._reader.DocumentLibraryUpdateBehaviour = value; }
        }

        [Category("Settings"), Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling {
            get { return this._reader.DateTimeHandling; }
            set { this._reader.DateTimeHandling = value; }
        }

        [Category("Settings"), Description("Displays all available the columns from the List schema.")]
        public bool ShowAllColumns {
            get { return this._reader.ShowAllColumns; }
            set { this._reader.ShowAllColumns = value; }
        }

        /// <summary>
        /// The TimeSpan is stored on the reader as given; this class does not convert it to
        /// milliseconds or clamp it.
        /// </summary>
        [Category("Settings"), Description("Default Http WebRequest Timeout")]
        public TimeSpan Timeout {
            get { return this._reader.Timeout; }
            set { this._reader.Timeout = value; }
        }

        [ReadOnly(true),Category("Settings"), Description("Delete or Recycle Items")]
        public SharePointDeleteOperationBehaviour DeleteOperationBehaviour {
            get { return this._reader.DeleteOperationBehaviour; }
            set { this._reader.DeleteOperationBehaviour = value; }
        }

        /// <summary>
        /// Browsable(false) hides the whole OAuth2 object from the grid; OAuth2Mode and
        /// OAuth2ClientId show two of its values instead.
        /// </summary>
        [Browsable(false)]
        public OAuth2ConnectionProperties OAuth2 { get => _reader.OAuth2; }

        /// <summary>
        /// ListId and ListBaseTemplate have getters only, so they can only be read through this
        /// view.
        /// </summary>
        [ReadOnly(true), Category("Connection"), Description("SharePoint List Id")]
        public Guid ListId { get => _reader.ListId; }

        [ReadOnly(true), Category("Connection"), Description("SharePoint List BaseTemplate Id")]
        public int ListBaseTemplate { get => _reader.ListBaseTemplate; }


        /// <summary>
        /// The body is empty because the base constructor takes the reader that every member here
        /// relies on.
        /// </summary>
        public SharePointDataSourceReaderWithRegistry(SharePointDataSourceReader reader) : base(reader){}

        internal IList<string> GetLists() {
            return this._reader.GetLists();
        }

        /// <summary>
        /// listName is passed through unchanged, so an empty or unknown name is left for the reader
        /// to handle.
        /// </summary>
        internal IList<string> GetViews(string listName) {
            return this._reader.GetViews(listName);
        }
    }
}
