/*
 * Finds when a Dataverse entity last changed and returns that time as UTC file time. Pulse loads a
 * reader type by its assembly-qualified name using reflection, then initializes it with the chosen
 * registry connection and the security service. It then calls GetEntityLastChanged with the entity
 * name and the FetchXml filter. The settings are stored as a Trigger element: RegistryKey and
 * EntityName are attributes, and the filter is the element's text. The two TransformMessage
 * overloads convert in each direction. Errors are logged as exception XML, and Pulse then returns
 * 0.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using ProviderParameter = Belverel.DataSync.Providers.ProviderParameter;
using LogSeverity = Belverel.Console.Library.Entities.LogSeverity;

namespace Belverel.Console.Triggers
{
    [DesignerAttribute(DisplayName = "Dataverse Entity Trigger", Description = "Trigger that runs when a change is detected in a Dataverse Entity.")]
    public class DataverseTrigger : DataSyncTriggerHandler, ITriggerData<DataverseTriggerData>
    {
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokeniser = new Tokeniser(Settings, SecurityService);

            var config = TransformMessage(Trigger.ConfigurationData);

            config.EntityName = tokeniser.Expand(config.EntityName, Tokens);
            config.EntityFilter = tokeniser.Expand(config.EntityFilter, Tokens);

            // This call comes before the try block, so an exception thrown here is not caught or
            // logged by this method.
            SetConnectionLibrary(config.ConnectionLibrary);

            try
            {
                // Type.GetType returns null when the assembly or type cannot be found. The next
                // call then throws, and the catch below logs the failure.
                var type = Type.GetType("Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011");

                // CreateInstance runs the parameterless constructor, including a non-public one.
                // If the object does not implement IDataSourceReader, the "as" cast yields null
                // and the Initialize call throws.
                var reader =
                    type.InvokeMember(type.Name,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance| BindingFlags.NonPublic, null, null, null, System.Globalization.CultureInfo.CurrentCulture) as IDataSourceReader;

                var connectionParms = new System.Collections.Generic.List<ProviderParameter>
                {
                    new ProviderParameter() { Name = "RegistryKey", Value = config.ConnectionLibrary }
                };

                // The registry key is passed to the reader as a provider parameter named
                // RegistryKey. The security service is passed by a separate Initialize call.
                reader.Initialize(connectionParms);
                reader.Initialize(DataSyncSecurityService);

                // Registry initialization happens only when the reader also implements
                // IDataSourceRegistry, and it receives this trigger.
                if (reader is IDataSourceRegistry registryReader)
                {
                    registryReader.InitializeFromRegistry(this);
                }

                // The method is found by name at run time. A return value that is not a DateTime
                // becomes null through "as DateTime?".
                var result = (reader.GetType().InvokeMember("GetEntityLastChanged",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, reader, new object[] { config.EntityName, config.EntityFilter })) as DateTime?;

	            // A null result returns 0, the same value Pulse returns on failure.
	            if (result != null)
	            {
		            var modifiedDate = result.Value;
		            return modifiedDate.ToFileTimeUtc();
		        }

	            return 0;
            }
            catch (Exception ex)
            {
                // The context is logged as library/entity, for example "Crm/account".
                LogService.LogEvent(LogSeverity.Error, "DataverseTrigger.Pulse", $"{config.ConnectionLibrary}/{config.EntityName}", new ExceptionWrapper<Exception>(ex).ExceptionXml);
            }

            return 0;
        }

        /// <summary>
        /// A ConnectionLibrary equal to "[NotSet]" is written as an empty RegistryKey. The filter
        /// is HTML-encoded, so FetchXml markup is stored as escaped text and not as child elements.
        /// </summary>
        public string TransformMessage(DataverseTriggerData message)
        {
            return string.Format("<Trigger RegistryKey=\"{0}\" EntityName=\"{1}\">{2}</Trigger>",
                (message.ConnectionLibrary == "[NotSet]" ? string.Empty : System.Web.HttpUtility.HtmlEncode(message.ConnectionLibrary)),
                System.Web.HttpUtility.HtmlEncode(message.EntityName),
                System.Web.HttpUtility.HtmlEncode(message.EntityFilter));
        }

        public DataverseTriggerData TransformMessage(string message)
        {
            var result = new DataverseTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var messageReader = new StringReader(message))
                {
                    var reader = new XmlTextReader(messageReader);
                    reader.XmlResolver = null;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            result.ConnectionLibrary = System.Web.HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "RegistryKey"));
                            result.EntityName = System.Web.HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "EntityName"));
                            // The attributes must be read first, because ReadElementString moves
                            // the reader past the element. It returns the text with XML entities
                            // already turned back into characters, so no HtmlDecode is needed
                            // here.
                            result.EntityFilter = reader.ReadElementString();

                            break;
                        }
                    }
                }
            }

            return result;
        }
    }
}
