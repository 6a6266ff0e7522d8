/*
 * Presents an ODataDataSourceReader to a property grid. Every property reads and writes straight
 * through to the inherited _reader, so this view holds no state of its own. The
 * System.ComponentModel attributes control grouping, labels, help text, read-only display and
 * which converter or editor the grid uses; they do not change what the setters do. Changing a
 * value here changes the reader at once, and GetSchemaEntities delegates to that same reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers.OData.TypeConverters;

namespace Belverel.DataSync.Providers.OData
{
    public class ODataDataSourceReaderWithRegistry : DataReaderRegistryView<ODataDataSourceReader>
    {
        #region Registry

        /// <summary>
        /// DisplayName labels RegistryKey as "Key" in the grid's Connection.Library group, while
        /// code still refers to it as RegistryKey.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        #endregion

        #region Connection

        /// <summary>
        /// ReadOnly(true) only stops the grid from editing the URL. Code can still assign it
        /// through the setter, which forwards the value to the reader.
        /// </summary>
        [Category("Connection")]
        [Description("The OData Service URL.")]
        [ReadOnly(true)]
        public string ServiceUrl
        {
            get { return _reader.ServiceUrl; }
            set { _reader.ServiceUrl = value; }
        }

        [Category("Connection")]
        [Description("Add to the Service URL when calling the service.")]
        public string ServiceAppendUrl
        {
            get { return _reader.ServiceAppendUrl; }
            set { _reader.ServiceAppendUrl = value; }
        }

        /// <summary>
        /// The TypeConverter attribute makes the grid use EntityTypeConverter for this string when
        /// it displays or edits the entity name.
        /// </summary>
        [Category("Connection")]
        [Description("The Entity in the Service to Return.")]
        [TypeConverter(typeof(EntityTypeConverter))]
        public string Entity
        {
            get { return _reader.Entity; }
            set { _reader.Entity = value; }
        }

        /// <summary>
        /// EntityKey and EntityKeyTypeName carry no Description, so the grid lists them under
        /// Connection with no help text.
        /// </summary>
        [Category("Connection")]
        public string EntityKey
        {
            get { return _reader.EntityKey; }
            set { _reader.EntityKey = value; }
        }

        [Category("Connection")]
        public string EntityKeyTypeName
        {
            get { return _reader.EntityKeyTypeName; }
            set { _reader.EntityKeyTypeName = value; }
        }

        [Category("Connection")]
        [Description("OData URL Item Navigation Convention")]
        public string EntityUrlItemConvention
        {
            get { return _reader.EntityUrlItemConvention; }
            set { _reader.EntityUrlItemConvention = value; }
        }
        #endregion

        #region Configuration

        /// <summary>
        /// The four Configuration flags are plain pass-throughs; whatever effect they have comes
        /// from the reader, not from this view.
        /// </summary>
        [Category("Configuration")]
        [Description("Show OData Navigation Properties in the Data Schema")]
        public bool ShowNavigationProperties
        {
            get { return _reader.ShowNavigationProperties; }
            set { _reader.ShowNavigationProperties = value; }
        }

        [Category("Configuration")]
        [Description("Auto expand OData Navigation Properties in the Data Schema")]
        public bool AutoExpandNavigationProperties
        {
            get { return _reader.AutoExpandNavigationProperties; }
            set { _reader.AutoExpandNavigationProperties = value; }
        }

        [Category("Configuration")]
        [Description("Auto select OData Properties in the Data Schema")]
        public bool AutoSelectProperties
        {
            get { return _reader.AutoSelectProperties; }
            set { _reader.AutoSelectProperties = value; }
        }

        [Category("Configuration")]
        [Description("Auto request the next page of results")]
        public bool AutoPageResults
        {
            get { return _reader.AutoPageResults; }
            set { _reader.AutoPageResults = value; }
        }

        #endregion

        #region Uri

        /// <summary>
        /// Each query option is shown under OData.Uri with its option name as the label, so
        /// UriSelectParameter appears as "$select". The text is stored on the reader exactly as
        /// typed, with no checking in this view.
        /// </summary>
        [Category("OData.Uri")]
        [Description("$select OData URI parameter")]
        [DisplayName("$select")]
        public string UriSelectParameter
        {
            get { return _reader.UriSelectParameter; }
            set { _reader.UriSelectParameter = value; }
        }

        [Category("OData.Uri")]
        [Description("$expand OData URI parameter")]
        [DisplayName("$expand")]
        public string UriExpandParameter
        {
            get { return _reader.UriExpandParameter; }
            set { _reader.UriExpandParameter = value; }
        }

        [Category("OData.Uri")]
        [Description("$filter OData URI parameter")]
        [DisplayName("$filter")]
        public string UriFilterParameter
        {
            get { return _reader.UriFilterParameter; }
            set { _reader.UriFilterParameter = value; }
        }

        [Category("OData.Uri")]
        [Description("$orderby OData URI parameter")]
        [DisplayName("$orderby")]
        public string UriOrderByParameter
        {
            get { return _reader.UriOrderByParameter; }
            set { _reader.UriOrderByParameter = value; }
        }

        [Category("OData.Uri")]
        [Description("$top OData URI parameter")]
        [DisplayName("$top")]
        public string UriTopParameter
        {
            get { return _reader.UriTopParameter; }
            set { _reader.UriTopParameter = value; }
        }

        [Category("OData.Uri")]
        [Description("$search OData URI parameter")]
        [DisplayName("$search")]
        public string UriSearchParameter
        {
            get { return _reader.UriSearchParameter; }
            set { _reader.UriSearchParameter = value; }
        }

        /// <summary>
        /// Unlike the $ options, this property has no DisplayName and keeps its property name as
        /// its label.
        /// </summary>
        [Category("OData.Uri")]
        [Description("Additional parameters passed to OData URI")]
        public string UriAdditionalParameter
        {
            get { return _reader.UriAdditionalParameter; }
            set { _reader.UriAdditionalParameter = value; }
        }
        #endregion

        #region Credentials

        /// <summary>
        /// ReadOnly(true) on a credentials object only stops the grid from assigning a new object
        /// here; the setter still forwards an assignment made in code.
        /// </summary>
        [Category("Credentials")]
        [ReadOnly(true)]
        [Description("OAuth2 connection Credentials")]
        public OAuth2ConnectionProperties OAuth2
        {
            get { return _reader.OAuth2; }
            set { _reader.OAuth2 = value; }
        }

        [Category("Credentials")]
        [ReadOnly(true)]
        [Description("Windows connection Credentials")]
        public WindowsAuthConnectionProperties Windows
        {
            get { return _reader.Windows; }
            set { _reader.Windows = value; }
        }

        #endregion
        #region Advanced

        /// <summary>
        /// WriterClassName is a name string, not a type. It sits in the Writer category, and the
        /// grid edits it through WriterTypeConverter.
        /// </summary>
        [Description("Writer Class Implementation")]
        [Category("Writer")]
        [TypeConverter(typeof(WriterTypeConverter))]
        public string WriterClassName
        {
            get { return _reader.WriterClassName; }
            set { _reader.WriterClassName = value; }
        }

        /// <summary>
        /// Listed with the writer settings; the flag is stored on the reader like the others.
        /// </summary>
        [Category("Writer")]
        [Description("Add the Additional Uri Parameter to the Write API Call")]
        public bool IncludeUriAdditionalParameterInWrite
        {
            get { return _reader.IncludeUriAdditionalParameterInWrite; }
            set { _reader.IncludeUriAdditionalParameterInWrite = value; }
        }

        /// <summary>
        /// Shown under Debug; the value is only passed through to the reader.
        /// </summary>
        [Description("Enable HTTP Request Tracing")]
        [Category("Debug")]
        public bool EnableTrace
        {
            get { return _reader.EnableTrace; }
            set { _reader.EnableTrace = value; }
        }

        #endregion
        
        #region Bindings

        /// <summary>
        /// The getter returns the reader's own list, so an editor that changes items in it, or adds
        /// to it, alters the reader directly. The setter replaces the reader's list reference.
        /// </summary>
        [Description("OData Column Bindings")]
        [Category("Columns")]
        [Editor(typeof(CollectionEditors.ODataColumnBindingPropertyEditor), typeof(UITypeEditor))]
        public List<ODataColumnBinding> Bindings
        {
            get { return _reader.Bindings; }
            set { _reader.Bindings = value; }
        }

        #endregion

        #region Transport

        /// <summary>
        /// Declared in the Transport region but shown in the Connection category, next to the
        /// service URL.
        /// </summary>
        [Category("Connection")]
        [Description("OData Service HTTP Request Timeout.")]
        public TimeSpan Timeout
        {
            get { return _reader.Timeout; }
            set { _reader.Timeout = value; }
        }

        #endregion

        /// <summary>
        /// All setup is left to the base constructor, which receives the reader; this class adds no
        /// fields of its own.
        /// </summary>
        public ODataDataSourceReaderWithRegistry(ODataDataSourceReader reader) : base(reader)
        {
           
        }

        /// <summary>
        /// The null-conditional call returns null instead of throwing when no reader is held;
        /// otherwise it returns whatever list the reader produces.
        /// </summary>
        internal List<string> GetSchemaEntities()
        {
            return _reader?.GetSchemaEntities();
        }
    }
}
