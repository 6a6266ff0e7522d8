/*
 * Builds a project file in XML from the global sync settings and the UI context, and saves it when
 * the user chooses to save. Execute either asks for a new file name or reuses the current
 * destination name, and then calls SaveProject, which writes the XML through WriteProjectXml and
 * then updates the context. WriteProjectXml writes the document into memory, then parses and
 * re-indents it before writing it to disk. GetType, FilterParameters and the GetFormattedXml
 * overloads are helpers that WriteProjectXml uses for each data source and for any embedded
 * provider XML. When an existing project also has a source name, the saved file is then uploaded
 * to that address.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Actions;

internal class ProjectSaveAction : ActionBase
{
    /// <summary>
    /// One helper serves the whole action instance and is reused for every upload, using the
    /// default credentials of the current Windows user.
    /// </summary>
    private readonly HttpWebRequestHelper cookiesHelper = new HttpWebRequestHelper {UseDefaultCredentials = true};

    public ProjectSaveAction()
    {
    }

    /// <summary>
    /// Returns Ok after a save and Cancel only when the save dialog is dismissed. An exception from
    /// saving or uploading propagates to the caller.
    /// </summary>
    public override ActionResult2 Execute(IUIContext context)
    {
        // An empty destination name means the project has not been saved before, so the user must
        // pick a file. Otherwise the project is saved silently to the known path.
        if (string.IsNullOrEmpty(SyncSettings.GetInstance().GetDestinationName()))
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = "DataSync Project|*.dsp";
                dialog.CheckPathExists = true;
                dialog.Title = "Save DataSync Project";

                if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
                {
                    // The project is saved before it is added to the recent list, so a failed
                    // write leaves the recent list unchanged.
                    SaveProject(context, dialog.FileName);

                    context.RecentManager.Add(dialog.FileName);

                    return ActionResult2.Ok;
                }
            }
        }
        else
        {
            // The file on disk is rewritten first, and the upload below sends that freshly written
            // file.
            SaveProject(context, SyncSettings.GetInstance().GetDestinationName());

            if (!string.IsNullOrEmpty(SyncSettings.GetInstance().GetSourceName()))
            {
                // Lowercasing affects only the address used for the cookie import, while the
                // upload below uses the source name in its original case. A source name that is
                // not an absolute URI throws here, after the local save has already completed.
                var url = new Uri(SyncSettings.GetInstance().GetSourceName().ToLowerInvariant());
                // Keeps only the scheme, host and port. The path and query are dropped, so cookies
                // are imported for the whole site and not for one page.
                var uri = new Uri(url.GetLeftPart(UriPartial.Authority));

                // Cookies must be imported before the web client is created, so that the client
                // returned next can send them with the upload.
                cookiesHelper.ImportWebBrowserCookies(uri);

                using (var webHelper = cookiesHelper.GetWebClient())
                {
                    // Uploads the local project file to the source address. The result returned by
                    // the server is discarded.
                    webHelper.UploadFile(SyncSettings.GetInstance().GetSourceName(), SyncSettings.GetInstance().GetDestinationName());
                }
            }

            return ActionResult2.Ok;
        }

        return ActionResult2.Cancel;
    }

    /// <summary>
    /// Writes the root element with the global options, then optional ignored columns and
    /// properties, then data source A with its schema, code, filter, calculated columns and
    /// lookups, then data source B, then key columns and any automation code. The document is built
    /// in memory first so that it can be reformatted before anything reaches the target file.
    /// </summary>
    public void WriteProjectXml(IUIContext context, string fileName)
    {
        // Created without a byte order mark, so the saved file has no BOM.
        Encoding encoding = new UTF8Encoding();

        using (var memoryStream = new MemoryStream())
        {
            var xmlWriter = new XmlTextWriter(memoryStream, encoding);

            xmlWriter.Formatting = Formatting.Indented;
            // Marks the document as standalone. This declaration is lost, though, because the
            // final reformatting writes out only the root element.
            xmlWriter.WriteStartDocument(true);
            xmlWriter.WriteStartElement("SyncData");
            // The project name is taken from the file name. For example, a path ending in
            // "Orders.dsp" gives the name "Orders".
            xmlWriter.WriteAttributeString("Name", Path.GetFileNameWithoutExtension(fileName));
            xmlWriter.WriteAttributeString("Version", GetType().Assembly.GetName().Version.ToString(3));
            xmlWriter.WriteAttributeString("DefaultBehaviour", SyncSettings.GetInstance().GetSynchronisationOption().ToString());
            xmlWriter.WriteAttributeString("EnableAdd", SyncSettings.GetInstance().GetShowPreview().ToString());
            xmlWriter.WriteAttributeString("EnableUpdate", SyncSettings.GetInstance().GetAutoStart().ToString());
            xmlWriter.WriteAttributeString("EnableDelete", SyncSettings.GetInstance().GetValidateOnSave().ToString());
            xmlWriter.WriteAttributeString("MatchColumns", SyncSettings.GetInstance().GetIsEnabled().ToString());
            xmlWriter.WriteAttributeString("CreateMissingColumns", SyncSettings.GetInstance().GetIncludeDeleted().ToString());
            xmlWriter.WriteAttributeString("DryRun", SyncSettings.GetInstance().GetDryRun().ToString());
            xmlWriter.WriteAttributeString("DuplicateKeyMode", SyncSettings.GetInstance().GetDuplicateKeyMode().ToString());
            xmlWriter.WriteAttributeString("ExecutionMode", SyncSettings.GetInstance().GetExecutionMode().ToString());
            xmlWriter.WriteAttributeString("ProjectOptions", SyncSettings.GetInstance().GetProjectOptions().ToString());

            // The element is written only when at least one column is ignored, so an empty list
            // leaves no trace in the file.
            if (SyncSettings.GetInstance().GetIgnoredColumns().Any())
            {
                xmlWriter.WriteStartElement("IgnoredColumns");
                foreach (string ignoredColumn in SyncSettings.GetInstance().GetIgnoredColumns())
                {
                    xmlWriter.WriteElementString("Column", ignoredColumn);
                }
                xmlWriter.WriteEndElement();
            }

            if (CollectionHelpers.ListHasItems(SyncSettings.GetInstance().GetProjectProperties()))
            {
                xmlWriter.WriteStartElement("Properties");
                foreach (ProjectProperty property in SyncSettings.GetInstance().GetProjectProperties())
                {
                    xmlWriter.WriteStartElement("Property");
                    xmlWriter.WriteAttributeString("Name", property.Name);
                    xmlWriter.WriteAttributeString("Value", property.Value);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }

            //// Data Source A
            if (SyncSettings.GetInstance().GetSourceReader() != null)
            {
                xmlWriter.WriteStartElement("DataSource");
                xmlWriter.WriteAttributeString("Role", "A");
                // Saves the reader's type as "full type name, assembly simple name" so that it can
                // be recreated later without tying the file to one assembly version.
                xmlWriter.WriteAttributeString("TypeName", GetType(SyncSettings.GetInstance().GetSourceReader().GetType()));
                xmlWriter.WriteAttributeString("EnableAdd", SyncSettings.GetInstance().GetSourceReader().EnableAdd.ToString());
                xmlWriter.WriteAttributeString("EnableUpdate", SyncSettings.GetInstance().GetSourceReader().EnableUpdate.ToString());
                xmlWriter.WriteAttributeString("EnableDelete", SyncSettings.GetInstance().GetSourceReader().EnableDelete.ToString());

                xmlWriter.WriteStartElement("Initialization");
                
                // Registry-backed settings are left out here, so they are not duplicated into the
                // file. See FilterParameters.
                foreach (var param in FilterParameters(SyncSettings.GetInstance().GetSourceReader()))
                {
                    xmlWriter.WriteStartElement("Setting");
                    xmlWriter.WriteAttributeString("Name", param.Name);
                    xmlWriter.WriteAttributeString("Value", param.Value);

                    // A ConfigKey attribute is written only for settings that have a non-empty
                    // key. Otherwise the attribute is left out entirely.
                    if (!string.IsNullOrEmpty(param.ConfigKey))
                    {
                        xmlWriter.WriteAttributeString("ConfigKey", param.ConfigKey);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();

                var initXml = SyncSettings.GetInstance().GetSourceReader().GetInitializationXml();

                if (!string.IsNullOrEmpty(initXml))
                {
                    xmlWriter.WriteStartElement("ProviderData");
                    // The provider XML is parsed and re-indented before being inserted raw. Only
                    // its root element is kept, which leaves out any XML declaration that would be
                    // invalid in this position. Malformed provider XML throws here and nothing is
                    // written to disk.
                    xmlWriter.WriteRaw(GetFormattedXml(initXml, Encoding.UTF8));
                    xmlWriter.WriteEndElement();
                }

                // Data Source Schema
                if (context.SourceSchema != null)
                {
                    xmlWriter.WriteStartElement("Schema");

                    foreach (var column in context.SourceSchema.ToNonLookupDynamicMap().Map)
                    {
                        xmlWriter.WriteStartElement("Column");
                        // Optional attributes follow one rule. ColumnDisplayName is written only
                        // when it differs from the name, and AllowNull and Unique only when they
                        // are true, so a missing attribute means the same name or false.
                        xmlWriter.WriteAttributeString("Name", column.ColumnNameA);

                        if (!string.Equals(column.ColumnNameA, column.ColumnDisplayNameA))
                                xmlWriter.WriteAttributeString("ColumnDisplayName", column.ColumnDisplayNameA);

                        xmlWriter.WriteAttributeString("ColumnNameDataType", column.DataType.ToString());

                        if (column.AllowNull) xmlWriter.WriteAttributeString("AllowNull", column.AllowNull.ToString());
                        if (column.Unique) xmlWriter.WriteAttributeString("Unique", column.Unique.ToString());

                        // The length is formatted with the invariant culture so that the number
                        // reads the same on every machine.
                        xmlWriter.WriteAttributeString("Length", column.Length.ToString(CultureInfo.InvariantCulture));
                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }

                // WriteRaw does no escaping, so the code is HTML-encoded first. Without this, a
                // "<" or "&" in the code would make the file invalid XML.
                if (!String.IsNullOrWhiteSpace(context.GetSourceTransformCode()))
                {
                    xmlWriter.WriteStartElement("TransformCode");
                    xmlWriter.WriteRaw(HttpUtility.HtmlEncode(context.GetSourceTransformCode()));
                    xmlWriter.WriteEndElement();
                }

                if (SyncSettings.GetInstance().GetSourceReader() != null)
                {
                    if (!string.IsNullOrWhiteSpace(SyncSettings.GetInstance().GetSourceReader().FilterExpression))
                    {
                        xmlWriter.WriteElementString("FilterExpression", SyncSettings.GetInstance().GetSourceReader().FilterExpression);
                    }
                }

                //// Calculation Columns
                if (SyncSettings.GetInstance().GetCalculatedColumns().Any())
                {
                    xmlWriter.WriteStartElement("CalculationColumns");
                    foreach (var source in SyncSettings.GetInstance().GetCalculatedColumns())
                    {
                        xmlWriter.WriteStartElement("Column");
                        xmlWriter.WriteAttributeString("Name", source.Name);
                        xmlWriter.WriteAttributeString("ColumnNameDataType", source.DataType);
                        // The expression becomes the encoded text content of the Column element,
                        // and its name and type are stored as attributes.
                        xmlWriter.WriteRaw(HttpUtility.HtmlEncode(source.Expression));
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }

                // Lookup Tables
                if (SyncSettings.GetInstance().GetLookups().Any())
                {
                    xmlWriter.WriteStartElement("Lookups");
                    foreach (var lookup in SyncSettings.GetInstance().GetLookups())
                    {
                        xmlWriter.WriteStartElement("Lookup");
                        xmlWriter.WriteAttributeString("Name", lookup.Name);
                        xmlWriter.WriteAttributeString("FromColumn", lookup.FromColumn);
                        xmlWriter.WriteAttributeString("FromColumnDisplayName", lookup.FromColumnDisplayName);
                        xmlWriter.WriteAttributeString("ToColumn", lookup.ToColumn);
                        xmlWriter.WriteAttributeString("ToColumnDisplayName", lookup.ToColumnDisplayName);
                        // Stores the full type name, for example "System.Int32", unlike the schema
                        // columns, which use DataType.ToString().
                        xmlWriter.WriteAttributeString("ColumnNameDataType", lookup.DataType.FullName);
                        
                        // Each lookup has its own nested DataSource element, laid out like the
                        // main one but without Role and Enable attributes.
                        xmlWriter.WriteStartElement("DataSource");
                        xmlWriter.WriteAttributeString("TypeName", GetType(lookup.DataSource.GetType()));

                        xmlWriter.WriteStartElement("Initialization");
                        foreach (var param in FilterParameters(lookup.DataSource))
                        {
                            xmlWriter.WriteStartElement("Setting");
                            xmlWriter.WriteAttributeString("Name", param.Name);
                            xmlWriter.WriteAttributeString("Value", param.Value);

                            if (!string.IsNullOrEmpty(param.ConfigKey))
                            {
                                xmlWriter.WriteAttributeString("ConfigKey", param.ConfigKey);
                            }

                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();

                        var lookupInitXml = lookup.DataSource.GetInitializationXml();

                        if (!string.IsNullOrEmpty(lookupInitXml))
                        {
                            xmlWriter.WriteStartElement("ProviderData");
                            xmlWriter.WriteRaw(GetFormattedXml(lookupInitXml, Encoding.UTF8));
                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteStartElement("Schema");
                        // Unlike the main schemas, a lookup always gets a Schema element, which is
                        // empty when the lookup has no columns.
                        foreach (var column in lookup.Columns)
                        {
                            xmlWriter.WriteStartElement("Column");
                            xmlWriter.WriteAttributeString("Name", column.LookupColumnName);

                            if (!string.Equals(column.LookupColumnName, column.LookupColumnDisplayName))
                                    xmlWriter.WriteAttributeString("ColumnDisplayName", column.LookupColumnDisplayName);
                                                        
                            xmlWriter.WriteAttributeString("ColumnNameDataType", column.DataType.ToString());

                            if (column.AllowNull) xmlWriter.WriteAttributeString("AllowNull", column.AllowNull.ToString());
                            if (column.Unique) xmlWriter.WriteAttributeString("Unique", column.Unique.ToString());

                            xmlWriter.WriteAttributeString("Length", column.Length.ToString(CultureInfo.InvariantCulture));
                            xmlWriter.WriteEndElement();
                        }
                        xmlWriter.WriteEndElement();


                        // These two calls close the lookup's DataSource element and then its
                        // Lookup element, in that order. Changing their count would misnest
                        // everything that follows.
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
                // Closes data source A. Everything from the schema down to the lookups above is
                // nested inside it.
                xmlWriter.WriteEndElement();
            }

            // Data Source B
            if (SyncSettings.GetInstance().GetDestinationReader() != null)
            {
                // Data source B mirrors A, but it has no transform code, calculated columns or
                // lookups.
                xmlWriter.WriteStartElement("DataSource");
                xmlWriter.WriteAttributeString("Role", "B");
                xmlWriter.WriteAttributeString("TypeName", GetType(SyncSettings.GetInstance().GetDestinationReader().GetType()));
                xmlWriter.WriteAttributeString("EnableAdd", SyncSettings.GetInstance().GetDestinationReader().EnableAdd.ToString());
                xmlWriter.WriteAttributeString("EnableUpdate", SyncSettings.GetInstance().GetDestinationReader().EnableUpdate.ToString());
                xmlWriter.WriteAttributeString("EnableDelete", SyncSettings.GetInstance().GetDestinationReader().EnableDelete.ToString());

                xmlWriter.WriteStartElement("Initialization");
                foreach (var param in FilterParameters(SyncSettings.GetInstance().GetDestinationReader()))
                {
                    xmlWriter.WriteStartElement("Setting");
                    xmlWriter.WriteAttributeString("Name", param.Name);
                    xmlWriter.WriteAttributeString("Value", param.Value);

                    if (!string.IsNullOrEmpty(param.ConfigKey))
                    {
                        xmlWriter.WriteAttributeString("ConfigKey", param.ConfigKey);
                    }

                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();

                var initXml = SyncSettings.GetInstance().GetDestinationReader().GetInitializationXml();

                if (!string.IsNullOrEmpty(initXml))
                {
                    xmlWriter.WriteStartElement("ProviderData");
                    xmlWriter.WriteRaw(GetFormattedXml(initXml, Encoding.UTF8));
                    xmlWriter.WriteEndElement();
                }

                // Schema
                if (context.DestSchema != null)
                {
                    xmlWriter.WriteStartElement("Schema");

                    foreach (var column in context.DestSchema.ToNonLookupDynamicMap().Map)
                    {
                        xmlWriter.WriteStartElement("Column");
                        xmlWriter.WriteAttributeString("Name", column.ColumnNameA);

                        if (!string.Equals(column.ColumnNameA, column.ColumnDisplayNameA))
                                xmlWriter.WriteAttributeString("ColumnDisplayName", column.ColumnDisplayNameA);
                                                    
                        xmlWriter.WriteAttributeString("ColumnNameDataType", column.DataType.ToString());

                        if (column.AllowNull) xmlWriter.WriteAttributeString("AllowNull", column.AllowNull.ToString());
                        if (column.Unique) xmlWriter.WriteAttributeString("Unique", column.Unique.ToString());

                        xmlWriter.WriteAttributeString("Length", column.Length.ToString(CultureInfo.InvariantCulture));
                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }

                if (SyncSettings.GetInstance().GetDestinationReader() != null)
                {
                    if (!string.IsNullOrWhiteSpace(SyncSettings.GetInstance().GetDestinationReader().FilterExpression))
                    {
                        xmlWriter.WriteElementString("FilterExpression", SyncSettings.GetInstance().GetDestinationReader().FilterExpression);
                    }
                }
           
                xmlWriter.WriteEndElement();
            }

            //// Saves the KeyColumn Configuration
            xmlWriter.WriteStartElement("KeyColumns");

            // Passes false to GetDataSchema; how the schema is built from that flag is decided by
            // the context.
            foreach (var column in context.GetDataSchema(false).Map)
            {
                xmlWriter.WriteStartElement("Column");

                xmlWriter.WriteAttributeString("ColumnName", column.ColumnName);
                xmlWriter.WriteAttributeString("ColumnNameA", column.ColumnNameA);
                xmlWriter.WriteAttributeString("ColumnNameB", column.ColumnNameB);

                // The display name attributes for each side are written only when they differ from
                // that side's column name.
                if (!string.Equals(column.ColumnNameA, column.ColumnDisplayNameA))
                    xmlWriter.WriteAttributeString("ColumnNameDisplayA", column.ColumnDisplayNameA);

                if (!string.Equals(column.ColumnNameB, column.ColumnDisplayNameB))
                    xmlWriter.WriteAttributeString("ColumnNameDisplayB", column.ColumnDisplayNameB);

                if (column.AllowNull) xmlWriter.WriteAttributeString("AllowNull", column.AllowNull.ToString());
                xmlWriter.WriteAttributeString("ColumnNameDataType", column.DataType.ToString());
                if (column.Ignore) xmlWriter.WriteAttributeString("Ignore", column.Ignore.ToString());
                if (column.Unique) xmlWriter.WriteAttributeString("Unique", column.Unique.ToString());
                xmlWriter.WriteAttributeString("Length", column.Length.ToString());
                if (column.ReadOnly) xmlWriter.WriteAttributeString("ReadOnly", column.ReadOnly.ToString());
                if (column.Dynamic) xmlWriter.WriteAttributeString("Dynamic", column.Dynamic.ToString());
                // The lookup name and lookup column are written only for lookup columns, so when
                // loading they only matter when Lookup is true.
                if (column.Lookup)
                {
                    xmlWriter.WriteAttributeString("Lookup", column.Lookup.ToString());
                    xmlWriter.WriteAttributeString("LookupName", column.LookupName);
                    xmlWriter.WriteAttributeString("LookupColumnName", column.LookupColumnName);
                }
                // Only non-default compare modes are written, so a missing CompareMode means the
                // enum's default value.
                if (column.Mode != default(DataSchemaCompareMode)) xmlWriter.WriteAttributeString("CompareMode", column.Mode.ToString());
                // TriggerUpdate is written only when it is false, so a missing attribute means
                // true. This is the reverse of the flags above.
                if (column.TriggerUpdate != true) xmlWriter.WriteAttributeString("TriggerUpdate", column.TriggerUpdate.ToString());

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();

            if (!string.IsNullOrWhiteSpace(context.GetAutomationCode()))
            {
                xmlWriter.WriteStartElement("AutomationCode");
                xmlWriter.WriteRaw(HttpUtility.HtmlEncode(context.GetAutomationCode()));
                xmlWriter.WriteEndElement();
            }

            // Flushes the Data to the Xml Doc
            xmlWriter.WriteEndDocument();
            // The writer must be flushed before the stream is rewound. Otherwise buffered output
            // would be missing from the text read back.
            xmlWriter.Flush();

            memoryStream.Seek(0, SeekOrigin.Begin);

            using (var tr = new StreamReader(memoryStream, encoding))
            {
                // The whole document is parsed again and indented before being written.
                // File.WriteAllText creates the file or replaces any existing content.
                File.WriteAllText(fileName, GetFormattedXml(tr.ReadToEnd(), encoding), encoding);
            }
        }
    }

    /// <summary>
    /// The dirty flag is cleared only after the XML has been written, so a failed write leaves the
    /// project marked as changed.
    /// </summary>
    protected void SaveProject(IUIContext context, string fileName)
    {
        this.WriteProjectXml(context, fileName);

        context.Dirty(false);
        context.SaveProject(fileName);
    }

    private string GetType(Type type)
    {
        var typeAssembly = type.Assembly.FullName.Split(',');
        return string.Format("{0}, {1}", type.FullName, typeAssembly[0]);
    }

    /// <summary>
    /// Loading the string into an XmlDocument checks that it is well-formed and throws XmlException
    /// otherwise.
    /// </summary>
    private static string GetFormattedXml(string xml, Encoding encoding)
    {
        var xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(xml);

        return GetFormattedXml(xmlDocument.DocumentElement, encoding);
    }

    /// <summary>
    /// Writes only the given element and its children, so any declaration or comment outside the
    /// root element is left out of the result.
    /// </summary>
    private static string GetFormattedXml(XmlElement element, Encoding encoding)
    {
        using (var mem = new MemoryStream())
        {
            using (var writer = new XmlTextWriter(mem, encoding))
            {
                writer.Formatting = Formatting.Indented;
                element.WriteTo(writer);
                // Flushing must happen before the stream is rewound, for the same reason as in
                // WriteProjectXml.
                writer.Flush();

                mem.Seek(0, SeekOrigin.Begin);

                using (var tr = new StreamReader(mem, encoding))
                {
                    return tr.ReadToEnd();
                }
            }
        }
    }

    /// <summary>
    /// Returns the reader's initialization parameters unchanged, unless the reader is a registry
    /// provider with a non-empty RegistryKey. In that case it drops every parameter whose name,
    /// compared ignoring case, also appears among the registry parameters.
    /// </summary>
    private static List<ProviderParameter> FilterParameters(IDataSourceReader reader)
    {
        var parameters = reader.GetInitializationParameters();

        if (!(reader is IDataSourceRegistry registryProvider))
        {
            return parameters;
        }

        if (string.IsNullOrEmpty(registryProvider.RegistryKey))
        {
            return parameters;
        }

        // When registry parameter names repeat, the last one wins, but only the name matters for
        // filtering. For example, the parameters Server, Database and Password checked against a
        // registry list holding "password" leave Server and Database.
        var registryDict = new Dictionary<string, ProviderParameter>(StringComparer.OrdinalIgnoreCase);

        foreach (var param in registryProvider.GetRegistryInitializationParameters())
        {
            registryDict[param.Name] = param;
        }

        // The original order of the kept parameters is preserved in the returned list.
        return parameters.Where(param => !registryDict.ContainsKey(param.Name)).ToList();
    }
}
