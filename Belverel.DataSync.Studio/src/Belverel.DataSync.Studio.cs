/*
 * Reads a saved project XML file into this loader. It takes settings from the Project element and
 * picks a connection registry. It loads the referenced assemblies, builds data source A from the
 * Atob element and data source B from the Btoa element, and fills the calculated columns and
 * schema map. If a Signature element verifies against the RSA key, it becomes a LicenseStatus, and
 * any OnDisposeAction code is compiled and started as automation. Last, each side's schema loads
 * asynchronously through LoadSchema, with ImportCallbacks reporting the start, each side's result
 * or error, and completion; InitializeRegistry links registry-aware readers to the chosen
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml;
using Belverel.DataSync;
using Belverel.DataSync.ConnectionRegistry;
using Belverel.DataSync.Interfaces;

internal sealed partial class ProjectLoader
{
    public void LoadProject(string fileName)
    {
        // The file name is stored before any callback or parsing, so it is set even when loading
        // fails straight away.
        SetFileName(fileName);
        // These one-argument calls come before any parsing. The same callbacks are called again
        // later with a reader, a schema or an exception for each side.
        ImportCallbacks.OnDataSourceA(this);
        ImportCallbacks.OnDataSourceB(this);
        ImportCallbacks.OnLoadStarted(this);
        try
        {
            // Declared outside the Project block because it is passed to LoadSchema for side A
            // near the end; it stays null when the file has no Project element.
            XmlNodeList lookupNodes = null;
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(fileName);
            // Without a Project element all settings and data sources are skipped, but the
            // signature check still runs and each side then reports an empty schema.
            var projectNode = xmlDocument.SelectSingleNode("/Belverel/Project");
            if (projectNode != null)
            {
                SetRegistryUrl(GetAttribute(projectNode, "RegistryDataSourceA"));
                SetRegistryName(GetAttribute(projectNode, "RegistryA"));
                SetLicenseServerUrl(GetAttribute(projectNode, "Active"));
                SetContinuousActivation(GetAttribute(projectNode, "Continuous"));
                // The browser dialog opens only when an activation URL exists and Continuous
                // equals "True" in any case; "true" opens it, "yes" does not.
                if (!string.IsNullOrEmpty(GetActivationUrl()) && GetContinuousActivation().Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    using (var dialog = new BrowserDialog())
                    {
                        dialog.GetBrowser().Navigate(new Uri(GetActivationUrl()).GetLeftPart(UriPartial.Authority));
                        dialog.ShowDialog(owner);
                    }
                }

                // An empty RegistryDataSourceA attribute selects a file-system registry rooted at
                // the project file's folder. The provider must be set here, before the data
                // sources are created, because InitializeRegistry reads it.
                if (string.IsNullOrEmpty(GetRegistryUrl()))
                {
                    SetRegistryProvider(new ConnectionRegistryProvider(new ConnectionRegistryFileSystemProvider(Path.GetDirectoryName(fileName))));
                    Trace.TraceInformation("Using registry '{0}'", GetRegistryProvider().RegistryNavigateUrl);
                }
                else
                {
                    Trace.TraceInformation("Using registry '{0}'", GetRegistryUrl());
                    SetRegistryProvider(new ConnectionRegistryProvider(new ConnectionRegistryOuvviProvider(GetRegistryUrl())));
                }

                var schemaRepositoryPath = GetAttribute(projectNode, "SchemaRepositoryPath");
                // The value store is replaced only when a path is given; otherwise the existing
                // one is passed on to the automation instance later.
                if (!string.IsNullOrEmpty(schemaRepositoryPath))
                {
                    SetValueStoreService(new ValueStoreService(schemaRepositoryPath));
                }

                SetProjectName(GetAttribute(projectNode, "ProjectName"));
                SetProjectDescription(GetAttribute(projectNode, "ProjectDescription"));
                SetProjectComment(GetAttribute(projectNode, "ProjectComment"));
                SetNotes(GetAttribute(projectNode, "Notes"));
                // bool.TryParse accepts "True" or "False" in any case. A missing or invalid
                // attribute leaves the setting as it was, and boolValue is reused by the checks
                // that follow.
                if (bool.TryParse(GetAttribute(projectNode, "FullTrustSoruceDisableCompileOnStart"), out var boolValue))
                {
                    SetDisableCompileOnStart(boolValue);
                }

                if (bool.TryParse(GetAttribute(projectNode, "FullTrustSoruceProtectOutputFiles"), out boolValue))
                {
                    SetProtectOutputFiles(boolValue);
                }

                if (bool.TryParse(GetAttribute(projectNode, "IsScheduleEnabled"), out boolValue))
                {
                    SetScheduleEnabled(boolValue);
                }

                if (bool.TryParse(GetAttribute(projectNode, "IsScheduleQuartzEnabled"), out boolValue))
                {
                    SetQuartzScheduleEnabled(boolValue);
                }

                if (bool.TryParse(GetAttribute(projectNode, "EnableConnectionPooling"), out boolValue))
                {
                    SetConnectionPooling(boolValue);
                }

                if (bool.TryParse(GetAttribute(projectNode, "EnableProcessAffinity2"), out boolValue))
                {
                    SetProcessAffinity(boolValue);
                }

                // This Enum.TryParse is case-sensitive, unlike the compare-mode parse in the map
                // loop below.
                if (Enum.TryParse<DuplicateKeyMode>(GetAttribute(projectNode, "DuplicateKeyMode"), out var duplicateKeyMode))
                {
                    SetDuplicateKeyMode(duplicateKeyMode);
                }

                // A new reference list is made on every load, so references from an earlier
                // project are not kept.
                SetReferences(new List<string>());
                var referenceNodes = xmlDocument.SelectNodes("/Belverel/Project/References/Reference");
                if (referenceNodes != null)
                {
                    foreach (XmlNode referenceNode in referenceNodes)
                    {
                        Trace.TraceInformation("Adding Reference: {0}", referenceNode.InnerText);
                        GetReferences().Add(referenceNode.InnerText);
                    }
                }

                // Each reference is tried first as written (absolute or relative to the current
                // directory), then in the folder of the assembly that holds ProductInfo, then in
                // the runtime directory. For example, "System.Data.dll" missing from both of the
                // first two locations is loaded from the runtime directory.
                foreach (var reference in GetReferences())
                {
                    if (File.Exists(reference))
                    {
                        AssemblyResolver.LoadAssembly(reference);
                        continue;
                    }

                    var runtimeDirectory = RuntimeEnvironment.GetRuntimeDirectory();
                    var directoryName = Path.GetDirectoryName(typeof(ProductInfo).Assembly.Location);
                    if (File.Exists(Path.Combine(directoryName, reference)))
                    {
                        AssemblyResolver.LoadAssembly(Path.Combine(directoryName, reference));
                    }
                    else if (File.Exists(Path.Combine(runtimeDirectory, reference)))
                    {
                        AssemblyResolver.LoadAssembly(Path.Combine(runtimeDirectory, reference));
                    }
                    else
                    {
                        // One unresolved reference ends the whole load; the FileNotFoundException
                        // catch then reports the error and completion for both sides.
                        throw new FileNotFoundException($"Could not find file '{reference}'.", reference);
                    }
                }

                SetProjectProperties(new List<ProjectProperty>());
                var propertyNodes = xmlDocument.SelectNodes("/Belverel/Project/Properties/Property");
                if (propertyNodes != null)
                {
                    foreach (XmlNode propertyNode in propertyNodes)
                    {
                        // Each property's name is taken from the node's ProjectName attribute, not
                        // from a Name attribute.
                        GetProjectProperties().Add(new ProjectProperty
                        {
                            Name = GetAttribute(propertyNode, "ProjectName"),
                            Value = GetAttribute(propertyNode, "Value")
                        });
                    }
                }

                var onDisposeNode = xmlDocument.SelectSingleNode("/Belverel/Project/Actions/OnDisposeAction");
                // Whitespace-only action text is ignored, so the automation block further down
                // runs only when real code is present.
                if (onDisposeNode != null && !string.IsNullOrWhiteSpace(onDisposeNode.InnerText))
                {
                    SetAutomationCode(onDisposeNode.InnerText);
                }

                // The certificate mode is applied before any data source is created.
                CertificateValidation.SetCertificateMode(GetCertificateMode());
                // Shared by both sides: side A reads DataSchemaSourceProvider and side B reads
                // DataSchemaDestinationProvider.
                XmlNode schemaProviderNode = null;
                var atobNode = xmlDocument.SelectSingleNode("/Belverel/Project/Atob");
                if (atobNode != null)
                {
                    var dataSourceType = GetAttribute(atobNode, "DataSource");
                    var parameterNodes = xmlDocument.SelectNodes("/Belverel/Project/Atob/Parameters/Parameter");
                    schemaProviderNode = xmlDocument.SelectSingleNode("/Belverel/Project/DataSchemaSourceProvider");
                    var filterSourceNode = xmlDocument.SelectSingleNode("/Belverel/Project/FilterExpressionSource");
                    // The filter expression source is read only when an Atob element exists.
                    if (filterSourceNode != null && !string.IsNullOrWhiteSpace(filterSourceNode.InnerText))
                    {
                        SetFilterExpressionSource(filterSourceNode.InnerText);
                    }

                    // Order matters: the reader is created, tagged as side A, linked to the
                    // registry, given its schema-provider XML, then its settings and filter. A
                    // failure at any step skips the rest for this side only.
                    try
                    {
                        SetDataSourceA(CreateDataSource(dataSourceType, parameterNodes, fileName));
                        GetDataSourceA().Side = DataSchemaSide.A;
                        InitializeRegistry(GetDataSourceA(), fileName);
                        if (schemaProviderNode != null && !string.IsNullOrEmpty(schemaProviderNode.InnerXml))
                        {
                            GetDataSourceA().InitializeXml(schemaProviderNode.InnerXml);
                        }

                        LoadDataSourceSettings(GetDataSourceA(), atobNode);
                        var filterNode = xmlDocument.SelectSingleNode("/Belverel/Project/Atob/FilterExpression");
                        if (filterNode != null && !string.IsNullOrWhiteSpace(filterNode.InnerText))
                        {
                            GetDataSourceA().FilterExpression = filterNode.InnerText;
                        }
                    }
                    catch (Exception e)
                    {
                        // The flag suppresses both the asynchronous schema load and the
                        // empty-schema callback for side A. The reader passed to the error
                        // callback may be null or only partly set up.
                        dataSourceAFailed = true;
                        ImportCallbacks.OnDataSourceA(this, GetDataSourceA(), null, e);
                    }
                }

                var btoaNode = xmlDocument.SelectSingleNode("/Belverel/Project/Btoa");
                if (btoaNode != null)
                {
                    var dataSourceType = GetAttribute(btoaNode, "DataSource");
                    var parameterNodes = xmlDocument.SelectNodes("/Belverel/Project/Btoa/Parameters/Parameter");
                    schemaProviderNode = xmlDocument.SelectSingleNode("/Belverel/Project/DataSchemaDestinationProvider");
                    try
                    {
                        // Side B follows the same steps as side A but reads no filter expression.
                        SetDataSourceB(CreateDataSource(dataSourceType, parameterNodes, fileName));
                        GetDataSourceB().Side = DataSchemaSide.B;
                        InitializeRegistry(GetDataSourceB(), fileName);
                        if (schemaProviderNode != null && !string.IsNullOrEmpty(schemaProviderNode.InnerXml))
                        {
                            GetDataSourceB().InitializeXml(schemaProviderNode.InnerXml);
                        }

                        LoadDataSourceSettings(GetDataSourceB(), btoaNode);
                    }
                    catch (Exception e2)
                    {
                        // Same rule as for side A: the flag keeps side B out of schema loading,
                        // and the error goes straight to the callback.
                        dataSourceBFailed = true;
                        ImportCallbacks.OnDataSourceB(this, GetDataSourceB(), null, e2);
                    }
                }

                SetCalculatedColumns(new List<DataCalculatedColumn>());
                var columnNodes = xmlDocument.SelectNodes("/Belverel/Project/CalculatedColumns/CalculatedColumn");
                if (columnNodes != null)
                {
                    foreach (XmlNode columnNode in columnNodes)
                    {
                        // The column name again comes from the ProjectName attribute, and the
                        // expression is the node's inner text.
                        GetCalculatedColumns().Add(new DataCalculatedColumn
                        {
                            Name = GetAttribute(columnNode, "ProjectName"),
                            DataType = GetAttribute(columnNode, "DataType"),
                            Expression = columnNode.InnerText
                        });
                    }
                }

                SetLookups(new List<DataLookup>());
                // Lookup nodes are only collected here; they go to LoadSchema for side A, while
                // side B receives null.
                lookupNodes = xmlDocument.SelectNodes("/Belverel/Project/Lookups/Lookup");
                SetSchemaMap(new DataSchema());
                // Each map item is filled by reflection. Every public instance property of
                // DataSchemaItem reads the attribute with the same name, and the conversion
                // depends on the property type's full name.
                var properties = typeof(DataSchemaItem).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                var mapNodes = xmlDocument.SelectNodes("/Belverel/Project/Map/Items/Item");
                if (mapNodes != null)
                {
                    foreach (XmlNode itemNode in mapNodes)
                    {
                        var dataSchemaItem = new DataSchemaItem();
                        foreach (var propertyInfo in properties)
                        {
                            var value = GetAttribute(itemNode, propertyInfo.Name);
                            switch (propertyInfo.PropertyType.FullName)
                            {
                                case "Belverel.DataSync.DataTypeConverter":
                                    propertyInfo.SetValue(dataSchemaItem, DataTypeConverter.GetType(value), null);
                                    break;
                                case "System.Int32":
                                    // A missing number becomes 0. Text that is not a number, such
                                    // as "abc", makes Convert.ToInt32 throw a FormatException,
                                    // which ends the load through the outer catch.
                                    if (string.IsNullOrEmpty(value))
                                    {
                                        value = "0";
                                    }

                                    propertyInfo.SetValue(dataSchemaItem, Convert.ToInt32(value, CultureInfo.InvariantCulture), null);
                                    break;
                                case "System.Boolean":
                                    if (string.IsNullOrEmpty(value))
                                    {
                                        // A missing boolean defaults to True only for the property
                                        // named Direction; every other boolean defaults to False.
                                        value = propertyInfo.Name.Equals("Direction") ? "True" : "False";
                                    }

                                    propertyInfo.SetValue(dataSchemaItem, Convert.ToBoolean(value, CultureInfo.InvariantCulture), null);
                                    break;
                                case "System.Guid":
                                    if (string.IsNullOrEmpty(value))
                                    {
                                        // A missing Guid becomes Guid.Empty. A malformed one makes
                                        // the Guid constructor throw and ends the load.
                                        value = Guid.Empty.ToString();
                                    }

                                    propertyInfo.SetValue(dataSchemaItem, new Guid(value), null);
                                    break;
                                case "Belverel.DataSync.DataSchemaCompareMode":
                                    // The compare mode is parsed ignoring case. An empty or
                                    // unknown value leaves the property at its default.
                                    if (!string.IsNullOrEmpty(value) && Enum.TryParse<DataSchemaCompareMode>(value, true, out var compareMode))
                                    {
                                        propertyInfo.SetValue(dataSchemaItem, compareMode, null);
                                    }

                                    break;
                                default:
                                    // Every other property type receives the attribute text
                                    // unchanged.
                                    propertyInfo.SetValue(dataSchemaItem, value, null);
                                    break;
                            }
                        }

                        GetSchemaMap().Map.Add(dataSchemaItem);
                    }
                }
            }

            // The signature check does not depend on the Project element and runs even when that
            // element is absent.
            var signatureNode = xmlDocument.SelectSingleNode("/Belverel/Signature");
            if (signatureNode != null && signatureNode.ChildNodes.Count > 0)
            {
                // The key container is opened in the machine key store rather than the user's.
                var rsa = new RSACryptoServiceProvider(new CspParameters
                {
                    Flags = CspProviderFlags.UseMachineKeyStore
                });
                rsa.FromXmlString("<RSAKeyValue><Modulus>YOUR_PUBLIC_KEY_MODULUS</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                // With XmlResolver set to null, no external entities or DTDs are fetched while the
                // signature is parsed again.
                var signatureDocument = new XmlDocument
                {
                    XmlResolver = null
                };
                // The signature is copied into its own document so the XPath queries below can
                // start at /Signature.
                signatureDocument.LoadXml(signatureNode.OuterXml);
                // License data is read only when the signature verifies; otherwise no license
                // status is set.
                if (VerifySignature(signatureDocument, rsa, false))
                {
                    var keyInfoNode = signatureDocument.SelectSingleNode("/Signature/KeyInfo/KeyValue/KeyInfo");
                    if (keyInfoNode != null)
                    {
                        // String values are turned from null into empty strings so the Equals
                        // comparisons below cannot throw.
                        var licenseName = GetValue<string>(keyInfoNode, "Name") ?? string.Empty;
                        var notValidBefore = GetValue<DateTime>(keyInfoNode, "NotValidBefore");
                        var notValidAfter = GetValue<DateTime>(keyInfoNode, "NotValidAfter");
                        var expirationDate = GetValue<DateTime>(keyInfoNode, "ExpirationDate");
                        var licenseProduct = GetValue<string>(keyInfoNode, "LicenseProduct") ?? string.Empty;
                        var licenseProductVersion = GetValue<string>(keyInfoNode, "LicenseProductVersion") ?? string.Empty;
                        _ = GetValue<string>(keyInfoNode, "Name");
                        var activationMode = GetValue<string>(keyInfoNode, "ActivationMode") ?? string.Empty;
                        var currentActivationMode = string.Empty;
                        GetLicenseServerUrl();
                        if (string.IsNullOrWhiteSpace(activationMode) || currentActivationMode.Equals(activationMode, StringComparison.OrdinalIgnoreCase))
                        {
                            var maxEdition = GetValue<int>(keyInfoNode, "MaxEdition");
                            // Product and version strings are compared ignoring case. A "LAN"
                            // version sets both the node-locked and the active-directory flags.
                            var isKeepAlive = licenseProduct.Equals("AN", StringComparison.OrdinalIgnoreCase);
                            var isTrial = licenseProduct.Equals("AT", StringComparison.OrdinalIgnoreCase);
                            var isIndividual = licenseProductVersion.Equals("Individual", StringComparison.OrdinalIgnoreCase);
                            var isNodeLocked = licenseProductVersion.Equals("LAN", StringComparison.OrdinalIgnoreCase);
                            var isActiveDirectory = isNodeLocked || licenseProductVersion.Equals("LDAP", StringComparison.OrdinalIgnoreCase);
                            // The window excludes both ends and uses UTC. A license that starts
                            // exactly at the current instant fails this check.
                            var isValid = DateTime.UtcNow > notValidBefore && DateTime.UtcNow < notValidAfter;
                            if (isValid)
                            {
                                // Each check runs only if the one before passed. A keep-alive
                                // license must also still be before its expiration date.
                                isValid = !isKeepAlive || (isKeepAlive && DateTime.UtcNow < expirationDate);
                            }

                            if (isValid)
                            {
                                // The expiration date must be later than ProductInfo.RELEASE_DAY.
                                isValid = expirationDate > ProductInfo.RELEASE_DAY;
                            }

                            if (isValid)
                            {
                                // An Individual version fails here, so no status is created for
                                // it.
                                isValid = !isIndividual;
                            }

                            if (isValid)
                            {
                                // Keep-alive and trial licenses pass expirationDate as the first
                                // date; every other license passes DateTime.MaxValue. The second
                                // date is always expirationDate.
                                var licenseStatus = new LicenseStatus(licenseName, isKeepAlive || isTrial ? expirationDate : DateTime.MaxValue, expirationDate, maxEdition);
                                licenseStatus.SetNodeLocked(isNodeLocked);
                                licenseStatus.SetKeepAlive(isKeepAlive);
                                licenseStatus.SetActiveAuthentication(isIndividual);
                                licenseStatus.SetTrial(isTrial);
                                licenseStatus.SetActiveDirectory(isActiveDirectory);
                                licenseStatus.SetActivationToken(GetValue<string>(keyInfoNode, "ActivationToken"));
                                var productInfoNode = signatureDocument.SelectSingleNode("/Signature/KeyInfo/KeyValue/KeyInfo/ProductInfo");
                                if (productInfoNode != null)
                                {
                                    foreach (XmlNode claimNode in productInfoNode)
                                    {
                                        // Each child node becomes a claim with its ClaimType
                                        // attribute and its full XML. A child without that
                                        // attribute throws here, so the load ends before any
                                        // status is set.
                                        licenseStatus.GetClaims().Add(new LicenseValidatorRequestClaim(claimNode.Attributes["ClaimType"].Value, claimNode.OuterXml));
                                    }
                                }

                                // The status is stored before the trace line. An unparsable
                                // license server URL therefore still leaves the status in place,
                                // although the Uri constructor throws into the outer catch.
                                SetLicenseStatus(licenseStatus);
                                Trace.TraceInformation("Activation OK to license server {0}", new Uri(GetLicenseServerUrl()).GetLeftPart(UriPartial.Authority));
                            }
                        }
                    }
                }
            }

            // The automation runs after both data sources exist, so it receives them, and before
            // any schema loading starts.
            if (!string.IsNullOrEmpty(GetAutomationCode()))
            {
                try
                {
                    var projectAutomationBase = ProjectAutomationGenerator.AutomationInstance(GetDataSourceA(), GetDataSourceB(), GetAutomationCode());
                    // A null instance means no automation object was produced, and the block is
                    // skipped.
                    if (projectAutomationBase != null)
                    {
                        projectAutomationBase.IsInteractive = true;
                        projectAutomationBase.Trace = new ProjectTraceWriter();
                        projectAutomationBase.ValueStoreService = GetValueStoreService();
                        // Property names are matched ignoring case. Two project properties whose
                        // names differ only in case make Add throw an ArgumentException, which the
                        // inner catch does not handle, so the load ends.
                        projectAutomationBase.Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        projectAutomationBase.ProjectName = GetProjectName();
                        projectAutomationBase.SchemaMap = GetSchemaMap().Copy();
                        foreach (var property in GetProjectProperties())
                        {
                            projectAutomationBase.Properties.Add(property.Name, property.Value);
                        }

                        projectAutomationBase.SetDataSourceA(GetDataSourceA());
                        projectAutomationBase.SetDataSourceB(GetDataSourceB());
                        Trace.TraceInformation("Starting OnInit Event.");
                        // Start is called only after every field is assigned and both data sources
                        // are attached.
                        projectAutomationBase.Start();
                    }
                }
                catch (CompileException)
                {
                }
            }

            // Two separate delegates to LoadSchema let each side pair its own BeginInvoke with its
            // own end callback.
            Action<IDataSourceReader, XmlNode, XmlNodeList, Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>> loadSchemaA = LoadSchema;
            Action<IDataSourceReader, XmlNode, XmlNodeList, Action<ProjectLoader, IDataSourceReader, DataSchema, Exception>> loadSchemaB = LoadSchema;
            if (GetDataSourceA() != null && !dataSourceAFailed)
            {
                // BeginInvoke runs LoadSchema on a thread-pool thread and calls EndLoadSchemaA
                // when it finishes. Side A is the only side that receives the lookup nodes.
                loadSchemaA.BeginInvoke(GetDataSourceA(), xmlDocument.SelectSingleNode("/Belverel/Project/Atob"), lookupNodes, ImportCallbacks.OnDataSourceA, EndLoadSchemaA, null);
            }
            else
            {
                // A side that failed has already reported its error in the catch above. A side
                // that is merely absent reports an empty schema instead.
                if (!dataSourceAFailed)
                {
                    ImportCallbacks.OnDataSourceA(this, GetDataSourceA(), new DataSchema(), null);
                }

                // With no asynchronous call, the end handler is called directly with a null
                // result, and then CompleteLoad runs.
                EndLoadSchemaA(null);
                CompleteLoad();
            }

            if (GetDataSourceB() != null && !dataSourceBFailed)
            {
                // Side B runs the same way, but without lookups and with EndLoadSchemaB as its
                // callback.
                loadSchemaB.BeginInvoke(GetDataSourceB(), xmlDocument.SelectSingleNode("/Belverel/Project/Btoa"), null, ImportCallbacks.OnDataSourceB, EndLoadSchemaB, null);
            }
            else
            {
                if (!dataSourceBFailed)
                {
                    ImportCallbacks.OnDataSourceB(this, GetDataSourceB(), new DataSchema(), null);
                }

                EndLoadSchemaB(null);
                // When neither side loads asynchronously, CompleteLoad is called once here and
                // once in side A's branch.
                CompleteLoad();
            }
        }
        catch (FileNotFoundException ex)
        {
            // This catch handles reference files that cannot be resolved and a missing project
            // file. Both sides get the error and a completion callback, so nothing waits on a
            // schema load that never started.
            ImportCallbacks.OnDataSourceA(this, GetDataSourceA(), null, ex);
            ImportCallbacks.OnDataSourceB(this, GetDataSourceB(), null, ex);
            ImportCallbacks.OnDataSourceACompleted(this);
            ImportCallbacks.OnDataSourceBCompleted(this);
        }
        catch (Exception ex)
        {
            // Any other failure, including bad map values, license claim errors and automation
            // property clashes, is reported the same way for both sides.
            ImportCallbacks.OnDataSourceA(this, GetDataSourceA(), null, ex);
            ImportCallbacks.OnDataSourceB(this, GetDataSourceB(), null, ex);
            ImportCallbacks.OnDataSourceACompleted(this);
            ImportCallbacks.OnDataSourceBCompleted(this);
        }
    }

    /// <summary>
    /// A null reader, or one that does not implement IDataSourceRegistry, is left unchanged. A
    /// non-empty key that the registry lacks only logs an error naming the side, and the reader is
    /// not initialized. An empty key or a key that is found runs InitializeFromRegistry against the
    /// provider chosen in LoadProject, so that provider must already be set.
    /// </summary>
    private void InitializeRegistry(IDataSourceReader reader, string fileName)
    {
        if (reader == null)
        {
            return;
        }

        var dataSourceRegistry = reader as IDataSourceRegistry;
        if (dataSourceRegistry != null)
        {
            if (!string.IsNullOrEmpty(dataSourceRegistry.RegistryKey) && !GetRegistryProvider().Items.ContainsKey(dataSourceRegistry.RegistryKey))
            {
                Trace.TraceError("{0} Error: Registry Key '{1}' not found", reader.Side == DataSchemaSide.A ? "Data Source A" : "Data Source B", dataSourceRegistry.RegistryKey);
            }
            else
            {
                dataSourceRegistry.InitializeFromRegistry(GetRegistryProvider());
            }
        }
    }
}
