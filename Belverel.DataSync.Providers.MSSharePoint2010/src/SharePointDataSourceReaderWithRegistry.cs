using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.MSSharePoint2010.TypeConverters;
using Belverel.DataSync.Providers.UI.TypeEditors;
using static Belverel.DataSync.WebSession;

namespace Belverel.DataSync.Providers.MSSharePoint2010
{

    /// <summary>
    /// Bundles a Registry with the configuration for a DataSource.
    /// </summary>
    public class SharePointDataSourceReaderWithRegistry : DataReaderRegistryView<SharePointDataSourceReader>
    {
        /// <summary>
        /// Gets or sets the name of the registry key.
        /// </summary>
        /// <value>
        /// The name of the registry key.
        /// </value>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public String RegistryKey
        {
            // This wrapper holds no state of its own. Every property reads and writes the wrapped
            // reader, so edits in the grid take effect on the reader immediately, with no separate
            // apply step.
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        /// <summary>
        /// Gets the SharePoint server url.
        /// </summary>
        /// <value>
        /// The SharePoint server url.
        /// </value>
        [ReadOnly(true)]
        [Category("Connection")]
        [Description("The Url used to Connect to SharePoint.")]
        public String SharePointUrl
        {
            // The setter still writes through to the reader even though the grid shows the
            // property as read-only. That attribute only stops editing in the property grid. Code
            // can still assign here, and the change lands directly on the underlying reader.
            get { return _reader.SharePointUrl; }
            set { _reader.SharePointUrl = value; }
        }

        /// <summary>
        /// Gets the authentication mode.
        /// </summary>
        /// <value>
        /// The authentication mode.
        /// </value>
        [Category("Connection")]
        [ReadOnly(true)]
        [Description("The Authentication Mode used to connect to SharePoint.")]
        public AuthenticationMode AuthenticationMode
        {
            // Only a getter exists, so the grid can never write this value back. It comes entirely
            // from the reader and can change only through the reader itself.
            get { return _reader.AuthenticationMode; }
        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        [Category("Connection")]
        [Description("The username used to connect to SharePoint.")]
        [ReadOnly(true)]
        public String Username
        {
            get { return _reader.Username; }
            set { _reader.Username = value; }
        }

        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <value>
        /// The domain.
        /// </value>
        [Category("Connection")]
        [Description("The domain used to connect to SharePoint.")]
        [ReadOnly(true)]
        public String Domain
        {
            get { return _reader.Domain; }
            set { _reader.Domain = value; }
        }

        /// <summary>
        /// Gets or sets the name of the SharePoint list.
        /// </summary>
        /// <value>
        /// The name of the SharePoint list.
        /// </value>
        [Category("Connection")]
        [Description("The name of the List in SharePoint.")]
        [TypeConverter(typeof(ListTypeConverter))]
        public String ListName
        {
            // The list name is passed through unchanged. The drop-down offered by
            // ListTypeConverter only suggests values, and a typed name that matches no list is
            // still stored on the reader.
            get { return _reader.ListName; }
            set { _reader.ListName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the SharePoint List View.
        /// </summary>
        /// <value>
        /// The name of the SharePoint list view.
        /// </value>
        [Category("Connection")]
        [Description("The name of the View in SharePoint.")]
        [ProviderCacheSetting(Name = "SharePoint2010.View")]
        [TypeConverter(typeof(ViewTypeConverter))]
        public String ListView
        {
            // The view is stored straight on the reader with no check against the current list.
            // Changing ListName does not clear or revalidate it here, so a view from an earlier
            // list can remain set.
            get { return _reader.ListView; }
            set { _reader.ListView = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show all columns].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show all columns]; otherwise, <c>false</c>.
        /// </value>
        [Category("Settings")]
        [Description("Displays all available the columns from the List schema.")]
        public bool ShowAllColumns
        {
            get { return _reader.ShowAllColumns; }
            set { _reader.ShowAllColumns = value; }
        }

        /// <summary>
        /// Gets or sets the camel query.
        /// </summary>
        /// <value>
        /// The camel query.
        /// </value>
        [Category("Connection")]
        [Description("Override the View Filter with a CAML Query.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public String ListViewCamlQuery
        {
            // The text from the multi-line editor is stored as typed, with no parsing or
            // validation here. Its description says it overrides the selected view's filter.
            get { return _reader.ListViewCamlQuery; }
            set { _reader.ListViewCamlQuery = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is document library.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is document library; otherwise, <c>false</c>.
        /// </value>
        [ReadOnly(true)]
        [Category("Connection")]
        [Description("SharePoint Document Library.")]
        public bool IsDocumentLibrary
        {
            // The grid treats this as read-only, but the setter lets code mark the source as a
            // document library. That flag goes with RootFolder, ListFolder and
            // DocumentLibraryUpdateBehaviour.
            get { return _reader.IsDocumentLibrary; }
            set { _reader.IsDocumentLibrary = value; }
        }

        /// <summary>
        /// Gets or sets the root folder.
        /// </summary>
        /// <value>
        /// The root folder.
        /// </value>
        [ReadOnly(true)]
        [Category("Connection")]
        [Description("SharePoint Library Root Folder.")]
        public string RootFolder
        {
            // The grid shows this as read-only, but code can still set it through this setter. It
            // is stored on the reader together with ListFolder.
            get { return _reader.RootFolder; }
            set { _reader.RootFolder = value; }
        }

        /// <summary>
        /// Gets or sets the name of the list folder.
        /// </summary>
        /// <value>
        /// The name of the list folder.
        /// </value>
        [ReadOnly(true)]
        [Category("Connection")]
        [Description("SharePoint Library Folder.")]
        public string ListFolder
        {
            get { return _reader.ListFolder; }
            set { _reader.ListFolder = value; }
        }

        /// <summary>
        /// Gets or sets the size of the update batch.
        /// </summary>
        /// <value>
        /// The size of the update batch.
        /// </value>
        [Category("Settings")]
        [Description("The number of items that are sent to the SharePoint Server on each Http request.")]
        public int UpdateBatchSize
        {
            // No range is enforced here. Zero or negative values reach the reader unchanged, and
            // any limits are up to the reader.
            get { return _reader.UpdateBatchSize; }
            set { _reader.UpdateBatchSize = value; }
        }

        /// <summary>
        /// Gets or sets the size of the query limit.
        /// </summary>
        /// <value>
        /// The size of the query limit.
        /// </value>
        [Category("Settings")]
        [Description("The number of items that are returned from the SharePoint Server on each Http request.")]
        public int QueryLimit
        {
            // As with UpdateBatchSize, any int is accepted and passed on without a check.
            get { return _reader.QueryLimit; }
            set { _reader.QueryLimit = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [tidy lookup data].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [tidy lookup data]; otherwise, <c>false</c>.
        /// </value>
        [Category("Settings")]
        [Description("Cleans the values returned from SharePoint Lookup Columns.")]
        public bool TidyLookupData
        {
            get { return _reader.TidyLookupData; }
            set { _reader.TidyLookupData = value; }
        }

        /// <summary>
        /// Gets or sets the update behaviour.
        /// </summary>
        /// <value>
        /// The update behaviour.
        /// </value>
        [Category("Settings")]
        [Description("On update of Document Library post file and Metadata.")]
        public LibraryUpdateBehaviour DocumentLibraryUpdateBehaviour
        {
            get { return _reader.DocumentLibraryUpdateBehaviour; }
            set { _reader.DocumentLibraryUpdateBehaviour = value; }
        }

        /// <summary>
        /// Gets or sets the date time handling.
        /// </summary>
        /// <value>
        /// The date time handling.
        /// </value>
        [Category("Settings")]
        [Description("DateTime Handling Utc or Local")]
        public DateTimeKind DateTimeHandling
        {
            get { return _reader.DateTimeHandling; }
            // Any DateTimeKind can be assigned, including Unspecified, even though the description
            // mentions only Utc or Local.
            set { _reader.DateTimeHandling = value; }
        }

        /// <summary>
        /// Requests timeout
        /// </summary>
        [Category("Settings")]
        [Description("Default Http WebRequest Timeout")]
        public TimeSpan Timeout
        {
            get { return _reader.Timeout; }
            // The TimeSpan is handed to the reader without a check, so zero or negative spans are
            // not rejected here.
            set { _reader.Timeout = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointDataSourceReaderWithRegistry"/> class.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public SharePointDataSourceReaderWithRegistry(SharePointDataSourceReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Gets the lists.
        /// </summary>
        /// <returns></returns>
        internal IList<String> GetLists()
        {
            // This passes straight through to the reader, so whatever the reader does on a failed
            // connection or an empty site reaches the caller unchanged. The method is internal so
            // the type converters in this assembly can fill their drop-downs.
            return _reader.GetLists();
        }

        /// <summary>
        /// Gets the views.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <returns></returns>
        internal IList<String> GetViews(String listName)
        {
            // The list name is handed on as given, with no null or empty check in this class. Any
            // validation is left to the reader.
            return _reader.GetViews(listName);
        }
    }
}
