/*
 * Polls a Crm entity for its last change time through a data source reader loaded by reflection.
 * Pulse parses the stored XML, and TransformMessage(string) overlays values from a named
 * connection library entry. Pulse then expands tokens in each field, gets a cached reader keyed by
 * a hash of the connection values and calls its GetEntityLastChanged method. A returned DateTime
 * becomes a UTC file time; 0 means no value or a logged failure. The designer list classes fill
 * the combo boxes, and both TransformMessage overloads share one Trigger layout that must stay
 * matched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.DataSync.Interfaces;
using ProviderParameter = Belverel.DataSync.Providers.ProviderParameter;
using System.IO;
using System.Xml;
using System.Web;

namespace Belverel.Console.Triggers
{
    /// <summary>
    /// Settings edited in the designer, stored by CrmTrigger.TransformMessage as the attributes and
    /// text content of one Trigger element.
    /// </summary>
    public class CrmTriggerData
    {
        /// <summary>
        /// The combo box offers a "[NotSet]" item with an empty value, then registry keys; a chosen
        /// key makes UpdateConnectionLibrarySettings override the connection fields below.
        /// </summary>
        [DesignerAttribute(Description = "Connection Library", ControlType = DesignerControlType.ComboBox, ListValuesDataSource = typeof(CrmTriggerConnectionLibraryTypeListItems), ListValuesDataSourceAutoPostBack = true, CssClass = "connectionLibrary")]
        public string ConnectionLibrary { get; set; }

        [DesignerAttribute(Description = "Entity Name", ControlType = DesignerControlType.TextBox, RequiredField = true)]
        public string EntityName { get; set; }

        [DesignerAttribute(Description = "Entity FetchXml Filter", ControlType = DesignerControlType.TextArea, RequiredField = false)]
        public string EntityFilter { get; set; }

        [DesignerAttribute(Description = "Organisation Service Url", ControlType = DesignerControlType.TextBox, RequiredField = false)]
        public string OrganisationServiceUrl { get; set; }
        [DesignerAttribute(Description = "Authentication Type", ControlType = DesignerControlType.ComboBox, RequiredField = true, ListValuesDataSource = typeof(CrmAuthenticationProviderTypeListItems))]
        public string AuthenticationProvider { get; set; }

        [DesignerAttribute(Description = "Username", ControlType = DesignerControlType.TextBox, RequiredField = false)]
        public string Username { get; set; }

        [DesignerAttribute(Description = "Password", ControlType = DesignerControlType.TextBoxPassword, RequiredField = false)]
        public string Password { get; set; }

        [DesignerAttribute(Description = "Domain", ControlType = DesignerControlType.TextBox, RequiredField = false)]
        public string Domain { get; set; }

        // Hidden
        public string CrmUrl { get; set; }
        /// <summary>
        /// CrmUrl and OrganisationName have no designer attribute; they are filled from the stored
        /// XML or from a connection library entry's CrmServerUrl and Organisation parameters.
        /// </summary>
        public string OrganisationName { get; set; }

        public CrmTriggerData()
        {
            // Matches the fallback that TransformMessage(string) uses when the
            // AuthenticationProvider attribute is absent, and the first item of
            // CrmAuthenticationProviderTypeListItems.
            AuthenticationProvider = "ManagedDomain";
        }
    }

    public class CrmAuthenticationProviderTypeListItems : DesignerListCollection
    {
        public CrmAuthenticationProviderTypeListItems(IDataService dataService)
        {
            Add(new DesignerListItem { Value = "ManagedDomain", Text = "ManagedDomain" });
            Add(new DesignerListItem { Value = "Federated", Text = "Federated" });
        }
    }

    public class CrmTriggerConnectionLibraryTypeListItems : DesignerListCollection
    {
        public CrmTriggerConnectionLibraryTypeListItems(IDataService dataService) : base()
        {
            // The empty value means choosing [NotSet] leaves ConnectionLibrary empty, so
            // UpdateConnectionLibrarySettings skips the lookup.
            Add(new DesignerListItem {Value = "", Text = "[NotSet]" });

            foreach (var registryItem in dataService.RegistryListGet())
            {
                // An exact, case-sensitive match on the same type name that Pulse loads with
                // Type.GetType, so only registry entries for that reader are listed.
                if (registryItem.DataType == "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011")
                {
                    Add(new DesignerListItem {Value = registryItem.Key, Text = registryItem.Key});
                }
            }
        }
    }

    /// <summary>
    /// Trigger for Crm Entity changes
    /// </summary>
    [Designer(DisplayName = "Crm Entity Trigger", Description = "Trigger that runs when a change is detected in a Crm Entity.")]
    public class CrmTrigger : TriggerHandler, ITriggerData<CrmTriggerData>
    {
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokeniser = new Tokeniser(Settings, SecurityService);
            var triggerData = TransformMessage(Trigger.ConfigurationData);
            // Tokens are expanded after parsing and after the connection library overlay, in every
            // field including Password, so the cache key below is built from expanded values.
            triggerData.OrganisationServiceUrl = tokeniser.Expand(triggerData.OrganisationServiceUrl);
            triggerData.CrmUrl = tokeniser.Expand(triggerData.CrmUrl);
            triggerData.OrganisationName = tokeniser.Expand(triggerData.OrganisationName);
            triggerData.EntityName = tokeniser.Expand(triggerData.EntityName);
            triggerData.Username = tokeniser.Expand(triggerData.Username);
            triggerData.Password = tokeniser.Expand(triggerData.Password);
            triggerData.Domain = tokeniser.Expand(triggerData.Domain);
            triggerData.AuthenticationProvider = tokeniser.Expand(triggerData.AuthenticationProvider);
            triggerData.EntityFilter = tokeniser.Expand(triggerData.EntityFilter);

            // The key is "CrmTrigger/" plus 64 hex characters of SHA-256 over CrmUrl,
            // OrganisationName, Username and Password joined with no separator.
            // OrganisationServiceUrl, AuthenticationProvider and Domain are not part of it, so
            // configurations that differ only in those produce the same key.
            var dataSourceReaderKey = $"CrmTrigger/{GetCacheKeyHash(triggerData.CrmUrl + triggerData.OrganisationName + triggerData.Username + triggerData.Password)}";

            try
            {
                // GetCacheItem receives the key, a factory that builds and initialises a reader,
                // and a UTC time ten minutes ahead.
                var dataSourceReader = Cache.GetCacheItem<IDataSourceReader>(dataSourceReaderKey, () =>
                {
                    var parameters = new List<ProviderParameter>()
                    {
                        new ProviderParameter { Name = "OrganisationServiceUrl", Value = triggerData.OrganisationServiceUrl },
                        new ProviderParameter { Name = "CrmServerUrl", Value = triggerData.CrmUrl },
                        new ProviderParameter { Name = "CrmAuthenticationProvider", Value = triggerData.AuthenticationProvider },
                        new ProviderParameter { Name = "Organisation", Value = triggerData.OrganisationName },
                        new ProviderParameter { Name = "Username", Value = triggerData.Username },
                        new ProviderParameter { Name = "Domain", Value = triggerData.Domain },
                        new ProviderParameter { Name = "Password", Value = triggerData.Password }
                    };

                    // Loaded by assembly-qualified name, so the provider assembly must resolve at
                    // run time; if it does not, Type.GetType returns null and the next call throws
                    // into the general catch.
                    var dataReader = Type.GetType("Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011");

                    // CreateInstance with a null argument array calls the parameterless
                    // constructor; the as-cast gives null when the object is not an
                    // IDataSourceReader.
                    var reader = dataReader.InvokeMember(dataReader.Name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null,
                        null, CultureInfo.CurrentCulture) as IDataSourceReader;

                    reader.Initialize(parameters);

                    return reader;
                }, DateTime.UtcNow.AddMinutes(10));

                // Called by name with the entity name and FetchXml filter, so the reader needs a
                // public instance GetEntityLastChanged that accepts those two strings.
                var result = dataSourceReader.GetType().InvokeMember(@"GetEntityLastChanged",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, dataSourceReader,
                    new object[] { triggerData.EntityName, triggerData.EntityFilter });

                // A null or non-DateTime result skips this and returns 0.
                if (result is DateTime nullable)
                {
                    return nullable.ToFileTimeUtc();
                }
            }
            catch (TargetInvocationException te)
            {
                // Exceptions thrown inside a reflected call arrive wrapped in
                // TargetInvocationException, so the inner exception is logged when present; the
                // context is CrmUrl/OrganisationName/EntityName.
                LogService.LogEvent(LogSeverity.Error, "CrmTrigger.Pulse", $"{triggerData.CrmUrl}/{triggerData.OrganisationName}/{triggerData.EntityName}", te.InnerException != null ? te.InnerException.ToString() : te.ToString());
            }
            catch (Exception ex)
            {
                LogService.LogEvent(LogSeverity.Error, "CrmTrigger.Pulse", $"{triggerData.CrmUrl}/{triggerData.OrganisationName}/{triggerData.EntityName}", ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256, treating null as an empty string.
        /// BitConverter.ToString gives uppercase pairs such as "AB-01-…", 95 characters for 32
        /// bytes, and removing the dashes leaves 64.
        /// </summary>
        private static string GetCacheKeyHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
        
        public string TransformMessage(CrmTriggerData message)
        {
            // Runs before writing, so values from a chosen connection library replace the
            // designer's entries in the stored XML.
            message = UpdateConnectionLibrarySettings(ConnectionLibrary, message);

            // Password is encrypted with SecurityService.EncryptString instead of HtmlEncoded.
            // EntityFilter goes in the element text because FetchXml is markup, and HtmlEncode
            // turns it into text that the XML reader unescapes back into markup when it reads it.
            // A literal "[NotSet]" is written as empty.
            return string.Format(@"<Trigger RegistryKey=""{0}"" OrganisationServiceUrl=""{1}"" CrmUrl=""{2}"" OrganisationName=""{3}"" EntityName=""{4}"" AuthenticationProvider=""{5}"" Username=""{6}"" Password=""{7}"" Domain=""{8}"" >{9}</Trigger>", 
                message.ConnectionLibrary == "[NotSet]" ? string.Empty : HttpUtility.HtmlEncode(message.ConnectionLibrary),
                HttpUtility.HtmlEncode(message.OrganisationServiceUrl),
                HttpUtility.HtmlEncode(message.CrmUrl),
                HttpUtility.HtmlEncode(message.OrganisationName),
                HttpUtility.HtmlEncode(message.EntityName),
                HttpUtility.HtmlEncode(message.AuthenticationProvider),
                HttpUtility.HtmlEncode(message.Username),
                string.IsNullOrEmpty(message.Password) ? string.Empty : SecurityService.EncryptString(message.Password),
                HttpUtility.HtmlEncode(message.Domain),
                HttpUtility.HtmlEncode(message.EntityFilter));
        }

        public CrmTriggerData TransformMessage(string message)
        {
            var result = new CrmTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (StringReader sr = new StringReader(message))
                {
                    XmlReader reader = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit };

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            result.ConnectionLibrary = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "RegistryKey"));
                            result.OrganisationServiceUrl = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "OrganisationServiceUrl"));
                            result.CrmUrl = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "CrmUrl"));
                            result.OrganisationName = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "OrganisationName"));
                            result.EntityName = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "EntityName"));
                            // Falls back to ManagedDomain when the attribute is missing.
                            result.AuthenticationProvider = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "AuthenticationProvider", "ManagedDomain"));
                            result.Username = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "Username"));

                            // Read without HtmlDecode, matching the writer, which does not
                            // HtmlEncode the encrypted password.
                            var password = XmlHelper.GetAttributeVal<string>(reader, "Password");

                            if (!string.IsNullOrEmpty(password))
                            {
                                try
                                {
                                    // A FormatException from SecurityService.GetEncryptedString is
                                    // swallowed, leaving Password null so parsing carries on.
                                    result.Password = SecurityService.GetEncryptedString(password);
                                }
                                catch (FormatException)
                                {
                                }
                            }

                            result.Domain = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "Domain"));
                            // Must follow the attribute reads because ReadElementString moves the
                            // reader past the element; it returns the text content, which is an
                            // empty string for an empty Trigger.
                            result.EntityFilter = reader.ReadElementString();

                            break;
                        }
                    }
                }
            }

            // Applied on read as well, so connection library values override the stored attributes
            // whenever the configuration is loaded.
            return UpdateConnectionLibrarySettings(ConnectionLibrary, result);
        }

        /// <summary>
        /// Returns the same instance. When ConnectionLibrary names an entry, each parameter present
        /// on it replaces the matching field, and fields without a parameter keep their values. An
        /// entry that cannot be found is logged and the value is returned unchanged.
        /// </summary>
        private CrmTriggerData UpdateConnectionLibrarySettings(IConnectionLibraryService connectionLibraryService, CrmTriggerData value)
        {
            if (!string.IsNullOrEmpty(value.ConnectionLibrary))
            {
                var connection = connectionLibraryService.ConnectionRegistryItemGet(value.ConnectionLibrary);

                if (connection == null)
                {
                    LogService.LogEvent(LogSeverity.Error, "CrmTrigger.ConnectionLibraryDoesNotExist", value.ConnectionLibrary, null);
                    return value;
                }

                // ToDictionary throws ArgumentException if two parameters share a Name.
                var parameterList = connection.Parameters.ToDictionary(k => k.Name);

                // Parameter names are those Pulse passes to the reader; for example, CrmServerUrl
                // fills CrmUrl and Organisation fills OrganisationName.
                value.OrganisationServiceUrl = parameterList.ContainsKey("OrganisationServiceUrl") ? parameterList["OrganisationServiceUrl"].Value : value.OrganisationServiceUrl;
                value.CrmUrl = parameterList.ContainsKey("CrmServerUrl") ? parameterList["CrmServerUrl"].Value : value.CrmUrl;
                value.OrganisationName = parameterList.ContainsKey("Organisation") ? parameterList["Organisation"].Value : value.OrganisationName;
                value.AuthenticationProvider = parameterList.ContainsKey("CrmAuthenticationProvider") ? parameterList["CrmAuthenticationProvider"].Value : value.AuthenticationProvider;
                value.Username = parameterList.ContainsKey("Username") ? parameterList["Username"].Value : value.Username;
                // The library password goes through SecurityServiceForDataSync, not the
                // SecurityService used for the trigger's own Password attribute.
                value.Password = parameterList.ContainsKey("Password") ? SecurityServiceForDataSync.GetEncryptedString( parameterList["Password"].Value ) : value.Password;
                value.Domain = parameterList.ContainsKey("Domain") ? parameterList["Domain"].Value : value.Domain;
            }

            return value;
        }
    }
}
