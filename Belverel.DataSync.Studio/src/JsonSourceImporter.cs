/*
 * Builds a JSON connection definition into the settings XML. It prompts for a URL seeded from a
 * root attribute of the current configuration, then loads JSON from a file or an HTTP GET. The
 * JSON can be narrowed with a token path from the dialog, and up to 100 items are sampled from
 * each array. The items' property names become columns whose types are inferred from the distinct
 * sampled values. The new Connection element is appended under Connections, and the whole document
 * is written back through SetTableName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Providers.Json;

sealed class JsonSourceImporter : SchemaXmlBuilder
{
    public JsonSourceImporter()
    {

    }

    public override ActionResult Execute(ISettingsWriter settings)
    {
        string baseUrl = ReadRootAttributeValue(settings.GetConfigurationXml());

        using (UrlPromptDialog dialog = new UrlPromptDialog())
        {
            dialog.SetUrl(baseUrl);

            if (dialog.ShowDialog((IWin32Window)settings.GetContext()) != DialogResult.OK)
                return ActionResult.Failed;

            var reader = new JsonDatasourceReader();
            reader.Initialize(settings.GetContext().GetTokenStoreService());
            reader.Initialize(settings.GetContext().GetSecurityService());
            reader.Initialize(settings.GetContext().GetValueStoreService());
            reader.Initialize(settings.GetContext().ProjectProperties);
            reader.ConfigurationXml = settings.GetConfigurationXml();
            reader.Datasource = dialog.GetName();

            string url = dialog.GetNormalizedUrl();

            Uri uri;
            // A relative or malformed URL ends the import with Failed before any request is made.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return ActionResult.Failed;

            JToken token = uri.IsFile ? reader.ExecuteOpenFileRequest(url) : reader.ExecuteGetRequest(url);

            // Case-insensitive keys merge properties such as "Id" and "ID" into one column, and
            // the mapping's SourceName takes the casing seen last.
            var columns = new Dictionary<string, MappingSet.Mapping>(StringComparer.OrdinalIgnoreCase);
            var values = new Dictionary<string, HashSet<object>>(StringComparer.OrdinalIgnoreCase);
            string path = string.Empty;

            // The dialog's comment value is used as a token path, and a path that matches nothing
            // ends with Failed.
            if (!string.IsNullOrEmpty(dialog.GetComment()))
            {
                token = token.SelectToken(dialog.GetComment());
                if (token == null)
                    return ActionResult.Failed;
                path = dialog.GetComment();
            }

            // Sample up to 100 items of each array found
            var items = new List<JToken>();

            // A root array yields its first 100 elements. Otherwise every array-valued property
            // contributes up to 100 elements, and path becomes the name of the last such property.
            // For example, an object with "users" and "orders" arrays samples both and records
            // "orders".
            if (token.Type == JTokenType.Array)
            {
                items.AddRange(token.Take(100));
            }
            else
            {
                foreach (JProperty property in token.Children<JProperty>())
                {
                    if (property.Value.Type != JTokenType.Array)
                        continue;

                    path = property.Name;
                    items.AddRange(property.Value.Take(100));
                }
            }

            foreach (JToken item in items)
            {
                foreach (JProperty property in item.Children<JProperty>())
                {
                    // Every column starts as string and is narrowed below from its sampled values.
                    columns[property.Name] = new MappingSet.Mapping() { SourceName = property.Name, TargetName = typeof(string).FullName };

                    HashSet<object> set;
                    // The set keeps distinct values only, so type inference sees each value once.
                    if (values.TryGetValue(property.Name, out set))
                        set.Add(property.Value.ToObject<object>());
                    else
                        values[property.Name] = new HashSet<object>(new object[] { property.Value.ToObject<object>() });
                }
            }

            foreach (MappingSet.Mapping column in columns.Values)
            {
                HashSet<object> set;
                if (values.TryGetValue(column.SourceName, out set))
                    column.TargetName = InferColumnType(set);
            }

            var document = new XmlDocument();
            document.LoadXml(settings.GetConfigurationXml());

            XmlNode parent = GetOrCreateChild(document, "Connections");
            XmlElement element = document.CreateElement("Connection");
            element.Attributes.Append(CreateNamedAttribute(document, "Name", dialog.GetName()));
            element.AppendChild(CreateParameterListElement(document, columns));

            // File sources store the full path unchanged. For HTTP sources, every occurrence of
            // the base URL is replaced by the "{BaseUrl}" placeholder. This step is skipped for an
            // empty base URL, because String.Replace throws on an empty search string.
            if (uri.IsFile)
                element.AppendChild(CreateValueElement(document, path, url));
            else
                element.AppendChild(CreateParameterElement(document, path, string.IsNullOrEmpty(baseUrl) ? url : url.Replace(baseUrl, "{BaseUrl}")));

            parent.AppendChild(element);

            // The full updated XML is passed, not just the new element.
            settings.SetTableName(document.OuterXml);

            return ActionResult.Success;
        }
    }
}
