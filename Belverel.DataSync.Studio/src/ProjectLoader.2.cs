/*
 * Loads a sync project from an XML file into the loader's properties, then reads the schema of
 * each data source in the background. LoadProject first reads the DataSync/Project node. From it
 * come the scalar settings, a connection registry provider, automation assemblies and properties,
 * the A and B data sources, calculated columns and a field map filled by reflection. If a
 * project-level ProviderSetup script is present, it is run against both sources. Each source that
 * was built without error then has its schema read asynchronously, and its completion goes to
 * OnSchemaAReadCompleted or OnSchemaBReadCompleted. ApplyConnectionRegistry relies on
 * RegistryProvider, which LoadProject assigns before it creates either data source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Belverel.DataSync;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Interfaces;

internal sealed partial class ProjectLoader
{
    /// <summary>
    /// Most failures are caught inside and reported to both sides through ProjectCallbacks rather
    /// than rethrown. Only the three notification calls before the try block can throw out of this
    /// method.
    /// </summary>
    public void LoadProject(string projectFile)
    {
        ProjectFile = projectFile;

        ProjectCallbacks.DataSourceALoaded(this);
        ProjectCallbacks.DataSourceBLoaded(this);
        ProjectCallbacks.ProjectLoading(this);

        try
        {
            XmlNodeList lookups = null;
            var document = new XmlDocument();
            // If the file is missing, XmlDocument.Load throws FileNotFoundException. The first
            // catch at the end handles it: it reports the error to both sides and marks both sides
            // finished.
            document.Load(projectFile);

            var projectNode = document.SelectSingleNode("DataSync/Project");
            // When the Project node is absent, nothing below is read or reset. Control falls
            // through to the automation and schema-reading stage with whatever values the loader
            // already holds.
            if (projectNode != null)
            {
                ServerUrl = ReadValue(projectNode, "ServerUrl");
                Description = ReadValue(projectNode, "Description");
                GeneratedBy = ReadValue(projectNode, "GeneratedBy");
                HostMode = ReadValue(projectNode, "ExtendedProperties");

                // HostUrl is not assigned in this method, so the check uses its current value.
                // GetLeftPart(Authority) keeps only the scheme, host and port, dropping any path
                // and query. ShowDialog blocks this call until the user closes the browser dialog.
                if (!string.IsNullOrEmpty(HostUrl) && HostMode.Equals("Cloud", StringComparison.OrdinalIgnoreCase))
                {
                    using (var frm = new BrowserDialog())
                    {
                        frm.Browser.Navigate(new Uri(HostUrl).GetLeftPart(UriPartial.Authority));
                        frm.ShowDialog(owner);
                    }
                }

                // An empty ServerUrl selects a file-system registry rooted at the project file's
                // directory. Any other value selects the ConnectionRegistryOuvviProvider at that
                // URL.
                if (String.IsNullOrEmpty(ServerUrl))
                {
                    RegistryProvider = new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(projectFile)));
                    Trace.TraceInformation("Connection Registry Path is: {0}", RegistryProvider.RegistryNavigateUrl);
                }
                else
                {
                    Trace.TraceInformation("Connection Registry Path is: {0}", ServerUrl);
                    RegistryProvider = new ConnectionRegistryProvider(new ConnectionRegistryOuvviProvider(ServerUrl));
                }

                var ctx = ReadValue(projectNode, "ValueStoreDataSource");
                // ValueStoreService is only replaced when the element has a value. Otherwise the
                // previous instance is kept, and later handed to the automation runtime.
                if (!string.IsNullOrEmpty(ctx))
                {
                    ValueStoreService = new ValueStoreService(ctx);
                }

                //Set the Connection Provider
                var connectionStrProvider = RegistryUrlHelper.Parse(RegistryProvider.RegistryNavigateUrl);
                // This must follow the registry setup, because the connection provider is parsed
                // from RegistryProvider.RegistryNavigateUrl.
                ConnectionProvider = connectionStrProvider;

                //Project Name
                ProjectName = ReadValue(projectNode, "Name");
                UnitOfWorkName = ReadValue(projectNode, "UnitOfWorkName");
                LogFile = ReadValue(projectNode, "LogFile");
                Version = ReadValue(projectNode, "Version");

                // bool.TryParse accepts "true" or "false" in any case. A missing or unparsable
                // value leaves the property unchanged. The same flag variable is reused for each
                // of the following settings.
                if (bool.TryParse(ReadValue(projectNode, "AutoSyncFromA"), out var flag))
                {
                    AutoSyncFromA = flag;
                }

                if (bool.TryParse(ReadValue(projectNode, "AutoSyncFromB"), out flag))
                {
                    AutoSyncFromB = flag;
                }

                if (bool.TryParse(ReadValue(projectNode, "ReadOnlyA"), out flag))
                {
                    ReadOnlyA = flag;
                }

                if (bool.TryParse(ReadValue(projectNode, "ReadOnlyB"), out flag))
                {
                    ReadOnlyB = flag;
                }

                if (bool.TryParse(ReadValue(projectNode, "Suspended"), out flag))
                {
                    Suspended = flag;
                }

                if (bool.TryParse(ReadValue(projectNode, "CaseInsensitiveSort"), out flag))
                {
                    CaseInsensitiveSort = flag;
                }

                // This Enum.TryParse overload is case-sensitive, unlike the compare-mode parse in
                // the field map below.
                if (Enum.TryParse(ReadValue(projectNode, "DuplicateKeyMode"), out DuplicateKeyMode dupevalue))
                {
                    DuplicateKeyMode = dupevalue;
                }

                //Allow Passing a custom dll to the automation runtime
                AutomationAssemblies = new List<string>();
                var assemblyFileName = document.SelectNodes("DataSync/Project/AutomationDLLs/AutomationDLL");
                if (assemblyFileName != null)
                {
                    foreach (XmlNode node in assemblyFileName)
                    {
                        Trace.TraceInformation("Project Automation assembly reference detected: '{0}'", node.InnerText);
                        AutomationAssemblies.Add(node.InnerText);
                    }
                }

                // Each entry is looked up in three places, in this order: the path as written
                // (relative to the current directory), then the directory of the assembly
                // containing ProductInfo, then the runtime directory. The first entry found
                // nowhere throws, which aborts the whole load through the outer catch.
                foreach (var source in AutomationAssemblies)
                {
                    //if it exists just use that one.
                    if (File.Exists(source))
                    {
                        AssemblyResolver.LoadAssembly(source);
                    }
                    else
                    {
                        //Fallback Try the in the framework directory
                        var frameworkpath = RuntimeEnvironment.GetRuntimeDirectory();
                        //Framework 2 path
                        var frameworkpath2 = Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);
                        //check framework location 2
                        if (File.Exists(Path.Combine(frameworkpath2, source)))
                        {
                            AssemblyResolver.LoadAssembly(Path.Combine(frameworkpath2, source));
                        }
                        // check framework location 1
                        else if (File.Exists(Path.Combine(frameworkpath, source)))
                        {
                            AssemblyResolver.LoadAssembly(Path.Combine(frameworkpath, source));
                        }
                        else
                        {
                            throw new FileNotFoundException($"Project Automation Assembly Dependency not found '{source}'", source);
                        }
                    }
                }

                //Project Automation Extended Properties
                AutomationProperties = new List<ProjectProperty>();
                var props = document.SelectNodes("DataSync/Project/AutomationProperties/AutomationProperty");
                if (props != null)
                {
                    foreach (XmlNode node in props)
                    {
                        AutomationProperties.Add(new ProjectProperty
                        {
                            Name = ReadValue(node, "Name"),
                            Value = ReadValue(node, "Value")
                        });
                    }
                }

                //Read Optional Script that Overrides Provider Initialization
                var provideSetup = document.SelectSingleNode("DataSync/Project/ProviderSetup");
                // A blank or whitespace-only ProviderSetup leaves any previously held script in
                // place.
                if (provideSetup != null && !string.IsNullOrWhiteSpace(provideSetup.InnerText))
                {
                    ProviderSetup = provideSetup.InnerText;
                }

                // CertificateMode is not read from the file here; the loader's current value is
                // applied.
                Belverel.DataSync.CertificateValidation.SetCertificateMode(CertificateMode);

                // A single variable holds the policy node; it is reassigned when side B is read.
                XmlNode policy = null;

                var schemaASource = document.SelectSingleNode("DataSync/Project/SchemaASource");
                if (schemaASource != null)
                {
                    var sourcename = ReadValue(schemaASource, "Name");
                    var sourceProperties = document.SelectNodes("DataSync/Project/SchemaASource/Properties/Property");
                    //Datasource Policy
                    policy = document.SelectSingleNode("DataSync/Project/SchemaASource/Policy");

                    // The variable holds the ProviderSetup text under SchemaASource, which is
                    // stored as DataSourceAProviderSetup.
                    var automationCodePropertyB = document.SelectSingleNode("DataSync/Project/SchemaASource/ProviderSetup");
                    if (automationCodePropertyB != null && !string.IsNullOrWhiteSpace(automationCodePropertyB.InnerText))
                    {
                        DataSourceAProviderSetup = automationCodePropertyB.InnerText;
                    }

                    try
                    {
                        // Side is set before ApplyConnectionRegistry because its error trace uses
                        // Side to print "A" or "B". Policy XML and settings are applied only after
                        // the registry has initialized the reader.
                        DataSourceA = CreateDataSource(sourcename, sourceProperties, projectFile, Providers);
                        DataSourceA.Side = DataSchemaSide.A;
                        ApplyConnectionRegistry(DataSourceA, projectFile);
                        if (policy != null && !String.IsNullOrEmpty(policy.InnerXml))
                        {
                            DataSourceA.InitializeXml(policy.InnerXml);
                        }
                        ReadDataSourceSettings(DataSourceA, schemaASource);

                        // Only side A reads a FilterExpression in this method.
                        var Source_A_filterexpression = document.SelectSingleNode("DataSync/Project/SchemaASource/FilterExpression");
                        if (Source_A_filterexpression != null && !string.IsNullOrWhiteSpace(Source_A_filterexpression.InnerText))
                        {
                            DataSourceA.FilterExpression = Source_A_filterexpression.InnerText;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The flag keeps this side out of the background schema read and stops the
                        // empty-schema callback later. DataSourceA may be null or only partly set
                        // up when it is passed to the callback.
                        dataSourceAFailed = true; //Mark as Encountering Errors
                        ProjectCallbacks.DataSourceALoaded(this, DataSourceA, null, ex);
                    }
                }

                var schemaBSource = document.SelectSingleNode("DataSync/Project/SchemaBSource");
                if (schemaBSource != null)
                {
                    var sourcename = ReadValue(schemaBSource, "Name");
                    var sourceProperties = document.SelectNodes("DataSync/Project/SchemaBSource/Properties/Property");
                    //Datasource Policy
                    policy = document.SelectSingleNode("DataSync/Project/SchemaBSource/Policy");
                    try
                    {
                        DataSourceB = CreateDataSource(sourcename, sourceProperties, projectFile, Providers);
                        DataSourceB.Side = DataSchemaSide.B;
                        ApplyConnectionRegistry(DataSourceB, projectFile);
                        if (policy != null && !string.IsNullOrEmpty(policy.InnerXml))
                        {
                            DataSourceB.InitializeXml(policy.InnerXml);
                        }
                        ReadDataSourceSettings(DataSourceB, schemaBSource);
                    }
                    catch (Exception ex)
                    {
                        dataSourceBFailed = true; //Mark as Encountering Errors
                        ProjectCallbacks.DataSourceBLoaded(this, DataSourceB, null, ex);
                    }
                }

                //Calculated Fields
                CalculatedColumns = new List<DataCalculatedColumn>();
                var calculatedFields = document.SelectNodes("DataSync/Project/CalculatedFields/CalculatedField");
                if (calculatedFields != null)
                {
                    foreach (XmlNode node in calculatedFields)
                    {
                        // Expression takes the element's whole text content.
                        CalculatedColumns.Add(new DataCalculatedColumn
                        {
                            Name = ReadValue(node, "Name"),
                            DataType = ReadValue(node, "DataType"),
                            Expression = node.InnerText
                        });
                    }
                }

                //Data Lookups
                Lookups = new List<DataLookup>();

                // The lookup nodes are only kept in this local variable and are passed to side A's
                // schema read. The Lookups list above is left empty by this method.
                lookups = document.SelectNodes("DataSync/Project/DataLookups/Lookup");
                SchemaMap = new DataSchema();

                //Field Mapping
                var map = document.SelectNodes("DataSync/Project/FieldMap/Field");
                // Every public instance property of DataSchemaItem is filled from the Field node
                // value with the same name. A new property therefore loads without any change
                // here, provided it is string-typed or one of the types handled in the switch.
                var propItems = typeof(DataSchemaItem).GetProperties(BindingFlags.Public | BindingFlags.Instance);

                if (map != null)
                {
                    foreach (XmlNode node in map)
                    {
                        var item = new DataSchemaItem();
                        foreach (var property in propItems)
                        {
                            var prpVal = ReadValue(node, property.Name);

                            switch (property.PropertyType.FullName)
                            {
                                case "System.Type":
                                    property.SetValue(item, DataTypeConverter.GetType(prpVal), null);
                                    break;
                                case "System.Int32":
                                    if (String.IsNullOrEmpty(prpVal))
                                    {
                                        // A missing Int32 value becomes -1. Invariant culture
                                        // keeps parsing independent of the user's locale.
                                        prpVal = "-1";
                                    }
                                    property.SetValue(item, Convert.ToInt32(prpVal, CultureInfo.InvariantCulture), null);
                                    break;
                                case "System.Boolean":
                                    if (String.IsNullOrEmpty(prpVal))
                                    {
                                        // A missing boolean defaults to true only for Updateable
                                        // and false for every other property. Text other than
                                        // true/false makes Convert.ToBoolean throw
                                        // FormatException, which reaches the outer catch.
                                        prpVal = property.Name.Equals("Updateable") ? "true" : "false";
                                    }
                                    property.SetValue(item, Convert.ToBoolean(prpVal, CultureInfo.InvariantCulture), null);
                                    break;
                                case "System.Guid":
                                    if (String.IsNullOrEmpty(prpVal))
                                    {
                                        // A missing value becomes Guid.Empty, so the Guid
                                        // constructor receives a parsable string.
                                        var empty = Guid.Empty;
                                        prpVal = empty.ToString();
                                    }
                                    property.SetValue(item, new Guid(prpVal), null);
                                    break;
                                case "Belverel.DataSync.DataSchemaCompareMode":
                                    // Parsing ignores case, so "exact" and "Exact" are treated
                                    // alike. An empty or unknown value leaves the property at its
                                    // default.
                                    if (!String.IsNullOrEmpty(prpVal))
                                    {
                                        if (Enum.TryParse(prpVal, true, out DataSchemaCompareMode dsCompareMode))
                                        {
                                            property.SetValue(item, dsCompareMode, null);
                                        }
                                    }
                                    break;
                                default:
                                    // Properties of any type not listed above receive the raw
                                    // string value.
                                    property.SetValue(item, prpVal, null);
                                    break;
                            }
                        }
                        //Add to Map
                        SchemaMap.Map.Add(item);
                    }
                }
            }

            //Generate Project
            try
            {
                // Only the project-level ProviderSetup triggers automation. It receives both data
                // sources even if either is null or failed.
                if (!string.IsNullOrEmpty(ProviderSetup))
                {
                    var runtime = Belverel.DataSync.ProjectAutomationGenerator.AutomationInstance(DataSourceA, DataSourceB, ProviderSetup);
                    if (runtime != null)
                    {
                        runtime.IsInteractive = true;
                        runtime.Trace = new ProjectTraceWriter();
                        runtime.ValueStoreService = ValueStoreService;
                        runtime.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        runtime.ProjectName = ProjectName;
                        // The runtime is given SchemaMap.Copy() rather than SchemaMap itself. This
                        // line needs SchemaMap to have been created, which happens only when the
                        // Project node was present.
                        runtime.SchemaMap = SchemaMap.Copy();

                        foreach (var prop in AutomationProperties)
                        {
                            // Dictionary.Add throws on a repeated name, compared ignoring case.
                            // That exception is not a CompileException, so it reaches the outer
                            // catch and aborts the load.
                            runtime.Properties.Add(prop.Name, prop.Value);
                        }

                        runtime.SetDataSourceA(DataSourceA);
                        runtime.SetDataSourceB(DataSourceB);

                        Trace.TraceInformation("Running Project Automation Compile");

                        // A CompileException from this block is caught and dropped, so the load
                        // still goes on to read the schemas.
                        runtime.Start();
                    }
                }
            }
            catch (Belverel.DataSync.CompileException)
            {
            }

            // BeginInvoke runs ReadSchema on a thread-pool thread and then calls the given
            // completion method. Both delegates wrap the same ReadSchema.
            var setFromA = new Action<IDataSourceReader, XmlNode, XmlNodeList, Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>>(ReadSchema);
            var setFromB = new Action<IDataSourceReader, XmlNode, XmlNodeList, Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>>(ReadSchema);

            if (DataSourceA != null && !dataSourceAFailed)
            {
                // Only side A receives the lookup nodes. Side A's loaded callback is passed in so
                // ReadSchema can report the schema or error.
                setFromA.BeginInvoke(DataSourceA, document.SelectSingleNode("DataSync/Project/SchemaASource"), lookups, new Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>(ProjectCallbacks.DataSourceALoaded), OnSchemaAReadCompleted, null);
            }
            else
            {
                // A side that already failed was reported in its catch block, so only a side with
                // no source is reported here, with an empty schema. The completion method is then
                // called directly with null, because no async result exists.
                if (!dataSourceAFailed) //if there was an error don't kill it.
                {
                    ProjectCallbacks.DataSourceALoaded(this, DataSourceA, new DataSchema(), null);
                }

                OnSchemaAReadCompleted(null);
                RegisterFileWatcher(); //Register the File Watcher
            }

            if (DataSourceB != null && !dataSourceBFailed)
            {
                // Side B gets null for lookups and reports through its own loaded callback.
                setFromB.BeginInvoke(DataSourceB, document.SelectSingleNode("DataSync/Project/SchemaBSource"), null,
                        new Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>(ProjectCallbacks.DataSourceBLoaded), OnSchemaBReadCompleted, null);
            }
            else
            {
                if (!dataSourceBFailed) //if there was an error don't kill it.
                {
                    ProjectCallbacks.DataSourceBLoaded(this, DataSourceB, new DataSchema(), null);
                }

                OnSchemaBReadCompleted(null);
                RegisterFileWatcher(); //Register the File Watcher
            }
        }
        catch (FileNotFoundException fex)
        {
            // Both sides are given the same exception and then marked finished.
            ProjectCallbacks.DataSourceALoaded(this, DataSourceA, null, fex);
            ProjectCallbacks.DataSourceBLoaded(this, DataSourceB, null, fex);

            ProjectCallbacks.DataSourceAFinished(this);
            ProjectCallbacks.DataSourceBFinished(this);
        }
        catch (Exception ex)
        {
            // Handled the same way as a missing file, so every other failure also finishes both
            // sides.
            ProjectCallbacks.DataSourceALoaded(this, DataSourceA, null, ex);
            ProjectCallbacks.DataSourceBLoaded(this, DataSourceB, null, ex);

            ProjectCallbacks.DataSourceAFinished(this);
            ProjectCallbacks.DataSourceBFinished(this);
        }
    }

    /// <summary>
    /// Only readers that implement IDataSourceRegistry are touched. An empty RegistryKey still
    /// initializes from the registry. A key that the registry does not contain logs an error and
    /// leaves the reader uninitialized, without throwing.
    /// </summary>
    private void ApplyConnectionRegistry(IDataSourceReader dataSourceReader, string relativeFileName)
    {
        if (dataSourceReader is IDataSourceRegistry registry)
        {
            if (!string.IsNullOrEmpty(registry.RegistryKey) && RegistryProvider.Items.ContainsKey(registry.RegistryKey) == false)
            {
                // The message places the side letter, "A" or "B", before the key, for example
                // "Source A" followed by the alias name.
                Trace.TraceError("Connection Registry Doesn't contain Alias: {0}Source {1}", dataSourceReader.Side == DataSchemaSide.A ? "A" : "B", registry.RegistryKey);
                return; //Break out the registry key doesn't exist.
            }
            registry.InitializeFromRegistry(RegistryProvider);
        }
    }
}
