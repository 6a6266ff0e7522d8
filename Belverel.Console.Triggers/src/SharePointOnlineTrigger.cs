/*
 * Polls a SharePoint Online list for its last change time and converts trigger settings between
 * XML and a typed object. Pulse parses the trigger's stored XML with the string overload of
 * TransformMessage and expands tokens in the list name. It then loads the SharePoint reader by
 * reflection, initializes it and asks it for the list's last change time. The
 * SharePointOnlineTriggerData overload writes the XML form, and the string overload reads it back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml;
using Newtonsoft.Json;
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
    /// <summary>
    /// SharePoint Online List Trigger
    /// </summary>
    [Designer(DisplayName = "SharePoint Online List Trigger", Description = "Trigger that runs when a change is detected in a SharePoint Online List.")]
    public class SharePointOnlineTrigger : DataSyncTriggerHandler, ITriggerData<SharePointOnlineTriggerData>
    {
        /// <summary>
        /// Returns the list's last change time as a UTC file time, or 0 when no time is returned or
        /// any step inside the try block throws.
        /// </summary>
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokeniser = new Tokeniser(Settings, SecurityService);
            // The string overload is used here, so an empty configuration yields an object whose
            // properties are null.
            var triggerData = TransformMessage(Trigger.ConfigurationData);

            // Expand the Token Values.
            triggerData.ListName = tokeniser.Expand(triggerData.ListName, Tokens);
            
            // Setup the Providers
            SetConnectionLibrary(triggerData.ConnectionLibrary);

            // The reader is created from an assembly-qualified type name at run time, so this
            // class needs no compile-time reference to the SharePoint provider assembly.
            try
            {
                 // Initialize the DataSource provider
                var type = Type.GetType("Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline");
                // CreateInstance with public and non-public flags and no arguments calls the
                // type's parameterless constructor, including a non-public one.
                var provider = type.InvokeMember(
                    type.Name,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                    null,
                    null,
                    null,
                    CultureInfo.CurrentCulture) as IDataSourceReader;

                var p = new List<ProviderParameter>()
                {
                    new ProviderParameter()
                    {
                        // The connection library value is passed to the reader under the name
                        // "RegistryKey", the same name used for the XML attribute.
                        Name = "RegistryKey",
                        Value = triggerData.ConnectionLibrary
                    }
                };

                // The reader receives its parameters, then the security service, then the token
                // store, all before the registry step below.
                provider.Initialize(p);
                provider.Initialize(DataSyncSecurityService);
                provider.Initialize(TokenStoreService);

                var registry = provider as IDataSourceRegistry;
                // Registry settings are loaded only when the reader implements
                // IDataSourceRegistry; the null-conditional call skips this otherwise.
                registry?.InitializeFromRegistry(this);

                // Get the time the List last changed
                var listLastChanged = provider.GetType().InvokeMember(
                    "GetListLastChanged", 
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                    null, 
                    provider, 
                    new object[] { triggerData.ListName }) as Nullable<DateTime>;

                // The cast yields null when the method returns null or something other than a
                // DateTime, and the method then returns 0. File time counts 100-nanosecond ticks
                // from 1601-01-01 UTC, so one second after that moment gives 10,000,000.
                if (listLastChanged.HasValue)
                    return listLastChanged.Value.ToFileTimeUtc();
            }
            catch (Exception ex)
            {
                // The connection library and list name go into the log entry together with the
                // exception XML.
                LogService.LogEvent(LogSeverity.Error, "SharePointOnlineTrigger.Pulse", string.Format("{0}/{1}", triggerData.ConnectionLibrary, triggerData.ListName), new ExceptionWrapper<Exception>(ex).ExceptionXml);
            }

            return 0;
        }

        public string TransformMessage(SharePointOnlineTriggerData message)
        {
            // "[NotSet]" is written as an empty RegistryKey. HtmlEncode runs before the value goes
            // into the attribute, so a list name such as A"B cannot close the attribute early.
            return string.Format("<Trigger RegistryKey=\"{0}\" ListName=\"{1}\"></Trigger>", 
                message.ConnectionLibrary == "[NotSet]" ? string.Empty : HttpUtility.HtmlEncode(message.ConnectionLibrary),
                HttpUtility.HtmlEncode(message.ListName));
        }

        public SharePointOnlineTriggerData TransformMessage(string message)
        {
            var trigger = new SharePointOnlineTriggerData();
            if (!string.IsNullOrEmpty(message))
            {
                using (var stringReader = new StringReader(message))
                {
                    // Prohibiting DTDs and clearing the resolver stops the reader from processing
                    // DTDs or loading external resources.
                    XmlReader reader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    // Only the first element named Trigger, matched without regard to case, is
                    // read. Missing attributes come back from GetAttributeVal unchanged, and the
                    // loop stops at the break.
                    while (reader.Read())
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            // Decoding mirrors the HtmlEncode in the writer. For example,
                            // &amp;quot; read back from the attribute becomes a double quote
                            // again.
                            trigger.ConnectionLibrary = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "RegistryKey"));
                            trigger.ListName = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "ListName"));
                            break;
                        }
                }
            }
            return trigger;
        }
    }
}
