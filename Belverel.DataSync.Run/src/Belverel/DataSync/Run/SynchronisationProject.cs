/*
 * Holds a synchronisation project: its settings, source and destination readers, column map and
 * lookups. Open loads these from a project XML file. It builds each reader by reflection from its
 * Type attribute and parameters, reads the source lookups, and fills map items by matching
 * attribute names to DataSchemaItem properties. GetProject then keeps the stored direction, or
 * GetProjectReverse swaps the sides and the A/B column names. Loading also sets the certificate
 * validation mode through CertificateValidation as a side effect.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Web;

using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Run
{
    public class SynchronisationProject
    {
        private IDataSourceReader _sourceData;
        private IDataSourceReader _destData;
        private DataSchema _map;

        private string _projectName;
        private string _version;
        private string _fileName;
        /// <summary>
        /// Open applies its own defaults, which match these, when attributes are missing.
        /// </summary>
        private bool _syncFailOnError = true;
        private bool _ignoreWhiteSpace = true;
        private bool _ignoreCase = true;
        private bool _overrideSSLCheck = false;
        /// <summary>
        /// Left unset, this is SyncAtoB, the enum's first value.
        /// </summary>
        private SynchronizationOption _syncOption;
        private bool _ignoreInvalidXmlChars;
        private string _sourceTransform;

        public enum SynchronizationOption
        {
            SyncAtoB,
            SyncBtoA,
            SyncAandB
        }

        public SynchronizationOption SyncOption
        {
            get { return _syncOption; }
            set { _syncOption = value; }
        }

        public bool SyncFailOnError
        {
            get { return _syncFailOnError; }
            set { _syncFailOnError = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set { _projectName = value; }
        }

        public bool IgnoreWhiteSpace
        {
            get { return _ignoreWhiteSpace; }
            set { _ignoreWhiteSpace = value; }
        }

        public bool IgnoreCase
        {
            get { return _ignoreCase; }
            set { _ignoreCase = value; }
        }

        public bool IgnoreInvalidXmlChars
        {
            get { return _ignoreInvalidXmlChars; }
            set { _ignoreInvalidXmlChars = value; }
        }

        public bool OverrideSSLCheck
        {
            get { return _overrideSSLCheck; }
            set { _overrideSSLCheck = value; }
        }

        public IDataSourceReader SourceData
        {
            get { return _sourceData; }
            set { _sourceData = value; }
        }

        public IDataSourceReader DestData
        {
            get { return _destData; }
            set { _destData = value; }
        }

        public string SourceTransform
        {
            get { return _sourceTransform; }
            set { _sourceTransform = value; }
        }

        public DataSchema Map
        {
            get { return _map; }
            set { _map = value; }
        }

        /// <summary>
        /// Stays null until set; Open always assigns a list, which may be empty.
        /// </summary>
        public ICollection<DataLookup> Lookups { get; set; }

        // Open a DataSync project from a XML File

        #region Open File

        public static SynchronisationProject Open(string fileName)
        {
            // Direction 0 keeps source and destination as written in the file.
            return Open(fileName, 0);
        }

        public static SynchronisationProject Open(string fileName, int direction)
        {
            // These defaults survive when the Project node or an attribute is absent.
            string projectName = string.Empty;
            string projectVersion = string.Empty;
            string projectSyncOption = string.Empty;
            bool projectSyncFailOnError = true;
            bool ignoreCase = true;
            bool ignoreWhiteSpace = true;
            bool ignoreInvlaidXmlChars = false;
            bool overrideSSLCheck = false;

            IDataSourceReader projectSource = null;
            IDataSourceReader projectDest = null;
            DataSchema projectMap = null;

            string sourceTransform = null;

            //Default True
            bool boolTryParseResult = true;

            var lookups = new List<DataLookup>();

            var xmldoc = new XmlDocument();
            // Load throws on a missing file or malformed XML; nothing here catches it.
            xmldoc.Load(fileName);

            // Finds the first Project element anywhere in the document. Without one, the readers
            // and map stay null and a project with default settings and an empty lookup list is
            // returned.
            XmlNode projectNode = xmldoc.SelectSingleNode("//Project");

            if (projectNode != null)
            {
                projectName = GetAttributeValue(projectNode, "Name");
                projectVersion = GetAttributeValue(projectNode, "Version");
                projectSyncOption = GetAttributeValue(projectNode, "SyncOption");

                if (bool.TryParse(GetAttributeValue(projectNode, "SyncFailOnError"), out boolTryParseResult))
                    projectSyncFailOnError = boolTryParseResult;

                if (bool.TryParse(GetAttributeValue(projectNode, "IgnoreCase"), out boolTryParseResult))
                    ignoreCase = boolTryParseResult;

                if (bool.TryParse(GetAttributeValue(projectNode, "IgnoreWhiteSpace"), out boolTryParseResult))
                    ignoreWhiteSpace = boolTryParseResult;

                if (bool.TryParse(GetAttributeValue(projectNode, "IgnoreInvalidXmlChars"), out boolTryParseResult))
                    ignoreInvlaidXmlChars = boolTryParseResult;

                if (bool.TryParse(GetAttributeValue(projectNode, "OverrideSSLCheck"), out boolTryParseResult))
                    overrideSSLCheck = boolTryParseResult;

                // Runs before any reader is created, so the chosen mode is already in effect when
                // readers are initialized below.
                CertificateValidation.SetCertificateMode(overrideSSLCheck);

                string dsType = string.Empty;
                XmlNodeList dsParameterList = null;

                //  Source Data Reader
                XmlNode dsNode = xmldoc.SelectSingleNode("//Project/DataSource[@Direction='Source']");
                if (dsNode != null)
                {
                    dsType = GetAttributeValue(dsNode, "Type");
                    // Collects the Initialization/Parameter children that become the reader's
                    // provider parameters.
                    dsParameterList = xmldoc.SelectNodes("//Project/DataSource[@Direction='Source']/Initialization/Parameter");

                    XmlNode sourceTransformNode = xmldoc.SelectSingleNode("//Project/DataSource[@Direction='Source']/Transform");
                    // The text is HTML-decoded after XML parsing. A stored "&amp;lt;" reads as
                    // "&lt;" and then becomes "<". A whitespace-only transform leaves
                    // sourceTransform null.
                    if (sourceTransformNode != null && !string.IsNullOrWhiteSpace(sourceTransformNode.InnerText))
                        sourceTransform = HttpUtility.HtmlDecode(sourceTransformNode.InnerText);

                    projectSource = GetInstanceOf(dsType, dsParameterList, fileName);
                    // The EnableAdd, EnableUpdate and EnableDelete attributes on the DataSource
                    // node are applied after the reader is initialized.
                    UpdateSynchronisationProperties(projectSource, dsNode);
                }

                // Destination Data Reader
                dsNode = xmldoc.SelectSingleNode("//Project/DataSource[@Direction='Destination']");
                if (dsNode != null)
                {
                    dsType = GetAttributeValue(dsNode, "Type");
                    dsParameterList = xmldoc.SelectNodes("//Project/DataSource[@Direction='Destination']/Initialization/Parameter");

                    projectDest = GetInstanceOf(dsType, dsParameterList, fileName);
                    UpdateSynchronisationProperties(projectDest, dsNode);
                }

                // Source Lookups
                XmlNodeList dataLookups = xmldoc.SelectNodes("//Project/DataSource[@Direction='Source']/Lookups/Lookup");
                if (dataLookups != null)
                {
                    foreach (XmlNode dataLookup in dataLookups)
                    {
                        var lookup = new DataLookup();
                        // The lookup's own DataSource is a child, so its paths are relative to the
                        // Lookup node.
                        XmlNode lookupDS = dataLookup.SelectSingleNode("DataSource");

                        if (lookupDS != null)
                        {
                            dsType = GetAttributeValue(lookupDS, "Type");
                            dsParameterList = lookupDS.SelectNodes("Initialization/Parameter");

                            lookup.DataSource = GetInstanceOf(dsType, dsParameterList, fileName);

                        }

                        lookup.Name = GetAttributeValue(dataLookup, "Name");
                        lookup.FromColumn = GetAttributeValue(dataLookup, "FromColumn");
                        lookup.ToColumn = GetAttributeValue(dataLookup, "ToColumn");
                        // Type.GetType yields null when the stored name cannot be resolved.
                        lookup.DataType = Type.GetType(GetAttributeValue(dataLookup, "DataType"));



                        // When making a lookup we got to update the available fields to the match the names of the lookup_table.
                        // To do this we need to get the schema and update the available fields.

                        foreach (var field in lookup.DataSource.GetDefaultDataSchema().Map)
                        {
                            // Each column of the lookup source's default schema becomes a lookup
                            // column tagged with the lookup's name, keeping its data type and
                            // nullability.
                            lookup.Columns.Add(new DataLookupColumn(lookup.Name, field.ColumnName, field.ColumnDisplayNameA, field.Unique)
                            {
                                DataType = field.DataType,
                                AllowNull = field.AllowNull
                            });
                        }

                        lookups.Add(lookup);

                    }
                }

                // Map Data
                projectMap = new DataSchema();
                // Map attribute names must equal DataSchemaItem's public instance property names;
                // an attribute with any other name is ignored.
                PropertyInfo[] propertyList = typeof(DataSchemaItem).GetProperties(BindingFlags.Public | BindingFlags.Instance);
                XmlNodeList mapNodes = xmldoc.SelectNodes("//Project/DataSourceMap/Map");

                foreach (XmlNode node in mapNodes)
                {
                    var dsi = new DataSchemaItem();

                    // Every property is set for every Map node, so an absent attribute gets the
                    // fallback below rather than the item's own initial value.
                    foreach (PropertyInfo prop in propertyList)
                    {
                        string value = GetAttributeValue(node, prop.Name);

                        switch (prop.PropertyType.FullName)
                        {
                            case "System.Type":
                                prop.SetValue(dsi, Type.GetType(value), null);
                                break;
                            case "System.Int32":
                                if (string.IsNullOrEmpty(value))
                                {
                                    // A missing integer becomes -1; non-numeric text makes Convert
                                    // throw FormatException.
                                    value = "-1";
                                }
                                // Invariant culture keeps parsing the same whatever the machine's
                                // locale.
                                prop.SetValue(dsi, Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture), null);
                                break;
                            case "System.Boolean":
                                if (string.IsNullOrEmpty(value))
                                {
                                    // A missing boolean becomes false. Convert.ToBoolean accepts
                                    // "True" or "false" in any case, and other text throws.
                                    value = "false";
                                }
                                prop.SetValue(dsi, Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture), null);
                                break;
                            case "System.Guid":
                                if (string.IsNullOrEmpty(value))
                                {
                                    // A missing Guid becomes Guid.Empty; malformed text makes the
                                    // Guid constructor throw.
                                    value = Guid.Empty.ToString();
                                }
                                prop.SetValue(dsi, new Guid(value), null);
                                break;
                            default:
                                // Any other property type receives the raw attribute string, which
                                // is empty when the attribute is absent.
                                prop.SetValue(dsi, value, null);
                                break;
                        }
                    }

                    projectMap.Map.Add(dsi);
                }
            }

            // Zero keeps the stored direction, and any other value loads the project reversed.
            if (direction == 0)
                return GetProject(fileName, projectName, projectVersion, ignoreCase, ignoreWhiteSpace, ignoreInvlaidXmlChars, projectSyncOption,
                    projectSyncFailOnError, projectSource, projectDest, projectMap, sourceTransform, lookups);

            return GetProjectReverse(fileName, projectName, projectVersion, ignoreCase, ignoreWhiteSpace, ignoreInvlaidXmlChars, projectSyncOption,
                   projectSyncFailOnError, projectSource, projectDest, projectMap, sourceTransform, lookups);
        }

        private static SynchronisationProject GetProject(string fileName, string projectName, string projectVersion,
                                                         bool ignoreCase, bool ignoreWhiteSpace, bool ignoreInvlaidXmlChars, string projectSyncOption,
                                                         bool projectSyncFailOnError, IDataSourceReader projectSource,
                                                         IDataSourceReader projectDest, DataSchema projectMap, string sourcetransform,
                                                         List<DataLookup> lookups)
        {
            var project = new SynchronisationProject
                              {
                                  FileName = fileName,
                                  ProjectName = projectName,
                                  Version = projectVersion,
                                  IgnoreCase = ignoreCase,
                                  IgnoreWhiteSpace = ignoreWhiteSpace,
                                  IgnoreInvalidXmlChars = ignoreInvlaidXmlChars,
                                  SyncFailOnError = projectSyncFailOnError,
                                  SourceTransform = sourcetransform,
                                  Lookups = lookups
                              };

            // Parsed case-insensitively, so "syncbtoa" gives SyncBtoA. An empty value keeps
            // SyncAtoB, and an unknown name makes Enum.Parse throw ArgumentException.
            if (!string.IsNullOrEmpty(projectSyncOption))
                project.SyncOption = (SynchronizationOption)Enum.Parse(typeof(SynchronizationOption), projectSyncOption, true);

            project.SourceData = projectSource;
            project.DestData = projectDest;
            project.Map = projectMap;

            return project;
        }

        /// <summary>
        /// Builds the project with the stored destination as source and vice versa. Settings,
        /// SyncOption and lookups are copied unchanged, and each reader keeps its own Enable flags.
        /// </summary>
        private static SynchronisationProject GetProjectReverse(string fileName, string projectName, string projectVersion,
                                                                bool ignoreCase, bool ignoreWhiteSpace, bool ignoreInvlaidXmlChars, string projectSyncOption,
                                                                bool projectSyncFailOnError, IDataSourceReader projectSource,
                                                                IDataSourceReader projectDest, DataSchema projectMap, string sourceTransform,
                                                                List<DataLookup> lookups)
        {
            var project = new SynchronisationProject
                              {
                                  FileName = fileName,
                                  ProjectName = projectName,
                                  Version = projectVersion,
                                  IgnoreCase = ignoreCase,
                                  IgnoreWhiteSpace = ignoreWhiteSpace,
                                  IgnoreInvalidXmlChars = ignoreInvlaidXmlChars,
                                  SyncFailOnError = projectSyncFailOnError,
                                  SourceTransform = sourceTransform,
                                  Lookups = lookups
                              };

            if (!string.IsNullOrEmpty(projectSyncOption))
                project.SyncOption = (SynchronizationOption)Enum.Parse(typeof(SynchronizationOption), projectSyncOption, true);

            project.SourceData = projectDest;
            project.DestData = projectSource;
            project.Map = projectMap;

            //Swap the Schema Round
            foreach (DataSchemaItem schema in project.Map.Map)
            {
                // Swaps names in place on the same DataSchemaItem objects, so A="Id",
                // B="CustomerId" becomes A="CustomerId", B="Id".
                string temp = schema.ColumnNameA;
                schema.ColumnNameA = schema.ColumnNameB;
                schema.ColumnNameB = temp;

                temp = schema.ColumnDisplayNameA;
                schema.ColumnDisplayNameA = schema.ColumnDisplayNameB;
                schema.ColumnDisplayNameB = temp;
            }

            return project;
        }

        #endregion Open File

        /// <summary>
        /// Expects "Namespace.Type, Assembly". Anything that does not split into exactly two
        /// comma-separated parts, such as a name that also carries a version, returns null without
        /// creating anything.
        /// </summary>
        private static IDataSourceReader GetInstanceOf(string typeName, XmlNodeList parameters, string projectFileName)
        {
            string[] parts = typeName.Split(',');
            if (2 != parts.Length) return default(IDataSourceReader);

            var obj = Activator.CreateInstance(parts[1], parts[0]);

            // The cast throws InvalidCastException if the created type does not implement
            // IDataSourceReader.
            var dr = (IDataSourceReader)obj.Unwrap();
            if (dr != null)
            {
                var parmList = GetParameterList(parameters, projectFileName);
                // Initialize receives ProjectFileName first, followed by the parameters from the
                // file.
                dr.Initialize(parmList);
            }

            return dr;
        }

        #region Helpers

        /// <summary>
        /// Only attributes that parse as booleans change the reader; missing ones leave its current
        /// values.
        /// </summary>
        private static void UpdateSynchronisationProperties(IDataSourceReader reader, XmlNode node)
        {
            string enableAdd = GetAttributeValue(node, "EnableAdd");
            string enableUpdate = GetAttributeValue(node, "EnableUpdate");
            string enableDelete = GetAttributeValue(node, "EnableDelete");

            bool tryResult;

            if (bool.TryParse(enableAdd, out tryResult))
                reader.EnableAdd = tryResult;
            if (bool.TryParse(enableUpdate, out tryResult))
                reader.EnableUpdate = tryResult;
            if (bool.TryParse(enableDelete, out tryResult))
                reader.EnableDelete = tryResult;
        }

        /// <summary>
        /// Returns the Value of the first node matching the relative XPath, or empty when nothing
        /// matches. For an element match, Value is null, so this suits attribute or text nodes.
        /// </summary>
        private static string GetDocumentValue(XmlNode node, string xpath)
        {
            XmlNode find = node.SelectSingleNode(xpath);

            if (find != null)
                return find.Value;

            return string.Empty;
        }

        /// <summary>
        /// A missing attribute gives an empty string, which bool.TryParse rejects and the map loop
        /// treats as absent.
        /// </summary>
        private static string GetAttributeValue(XmlNode node, string name)
        {
            XmlAttribute attr = node.Attributes[name];

            if (attr != null)
                return attr.Value;

            return string.Empty;
        }

        /// <summary>
        /// ProjectFileName is always first. Each Parameter node then adds its Name, Value and
        /// ConfigKey, empty when absent, with duplicates kept in document order.
        /// </summary>
        private static List<ProviderParameter> GetParameterList(XmlNodeList parameterList, string projectFileName)
        {
            var pl = new List<ProviderParameter>
                     {
                         new ProviderParameter("ProjectFileName", projectFileName)
                     };

            foreach (XmlNode node in parameterList)
            {
                pl.Add(new ProviderParameter(GetAttributeValue(node, "Name"), GetAttributeValue(node, "Value"),
                                             GetAttributeValue(node, "ConfigKey")));
            }

            return pl;
        }

        #endregion Helpers
    }
}
