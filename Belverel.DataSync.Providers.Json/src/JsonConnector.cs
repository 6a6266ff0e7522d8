/*
 * Builds a connector model from an XML service description: its name, declared parameters,
 * authentication settings, and for each datasource its action pipelines and writer operations.
 * ParseConnectorConfiguration reads the document forward once and hands the subtrees of
 * Authentication and Datasource elements to their own parsers. Each step inside an Action becomes
 * middleware registered on the JsonDatasource through Use, in document order. After parsing,
 * values from the supplied dictionary overwrite the defaults of matching declared parameters.
 * GetDatasource then finds a parsed datasource by name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using Belverel.DataSync;
using Belverel.DataSync.Providers.Json.Actions;

namespace Belverel.DataSync.Providers.Json
{
    class JsonConnector
    {
        public string Name { get; set; }

        public IList<ProviderParameter> Parameters { get; set; } = new List<ProviderParameter>();

        public IList<JsonDatasource> Datasources { get; set; } = new List<JsonDatasource>();

        public JsonAuthentication Authentication { get; set; } = new JsonAuthentication();

        public JsonDatasource GetDatasource(string name)
        {
            // The first match ignoring case wins, so of two datasources whose names differ only in
            // case the later one is never returned. A name with no match throws ArgumentException
            // instead of returning null.
            return Datasources.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException($"Datasource '{name}' was not found in service description.");
        }

        public void ParseConnectorConfigurationFile(string fileName, IDictionary<string,string> parameters)
        {
            // A null or empty file name leaves the connector unchanged and throws nothing.
            if (!string.IsNullOrEmpty(fileName))
            {
                // Without this, if a DTD is specified, the XmlTextReader will attempt to resolve the DTD Uri:
                // e.g.  http://www.w3.org/TR/html4/loose.dtd
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;

                using (XmlReader reader = XmlReader.Create(fileName, settings))
                {
                    // The using block disposes the reader even if parsing throws partway.
                    ParseConnectorConfiguration(reader, parameters);
                }
            }
        }

        public void ParseConnectorConfiguration(XmlReader reader, IDictionary<string, string> parameters)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Connector":
                            Name = reader.GetAttribute("name");
                            break;

                        case "Authentication":
                            ParseConnectorAuthentication(reader.ReadSubtree());
                            break;

                        case "Datasource":
                            // The name is read before ReadSubtree, while the reader still sits on
                            // the Datasource start element.
                            Datasources.Add(ParseConnectorDatasource(reader.GetAnyAttribute("name"), reader.ReadSubtree()));
                            break;

                        case "Parameter":
                            Parameters.Add(new ProviderParameter(reader.GetAnyAttribute("name"), reader.GetAnyAttribute("value")));
                            break;
                    }
                }
            }

            // Set the Values of Existing Parameters from the serialized value...
            if (parameters != null)
            {
                // Only parameters declared in the description get a value. Dictionary keys with no
                // matching parameter are ignored, and a key is matched using the dictionary's own
                // comparer.
                foreach (var parameter in Parameters)
                {
                    if (parameters.TryGetValue(parameter.Name, out var paramValue))
                    {
                        parameter.Value = paramValue;
                    }
                }
            }
        }

        /// <summary>
        /// Each OAuth2, BasicAuth or AuthorizationHeader element replaces any earlier setting of
        /// that kind. HttpHeader elements add up in a list that is created the first time one is
        /// met.
        /// </summary>
        private void ParseConnectorAuthentication(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "OAuth2":
                            Authentication.OAuth2 = new JsonAuthentication.JsonOAuth2
                            {
                                AuthoriseUrl = reader.GetAnyAttribute("authorise-url"),
                                TokenUrl = reader.GetAnyAttribute("token-url"),
                                ClientId = reader.GetAnyAttribute("client-id"),
                                ClientSecret = reader.GetAnyAttribute("client-secret"),
                                Username = reader.GetAnyAttribute("username"),
                                Password = reader.GetAnyAttribute("password"),
                                GrantType = reader.GetAnyAttribute("grant-type"),
                                Scope = reader.GetAnyAttribute("scope"),
                                Prompt = reader.GetAnyAttribute("prompt"),
                                CertificateThumbprint = reader.GetAnyAttribute("certificate-thumbprint", "certificate", "thumbprint")
                            };

                            // The port comes from redirect-port or port. If neither holds a whole
                            // number, RedirectPort keeps its default of 0.
                            if (int.TryParse(reader.GetAnyAttribute("redirect-port","port"), out int port ))
                            {
                                Authentication.OAuth2.RedirectPort = port;
                            }

                            break;

                        case "BasicAuth":
                            Authentication.BasicAuth = new JsonAuthentication.JsonBasicAuth
                            {
                                Username = reader.GetAnyAttribute("username"),
                                Password = reader.GetAnyAttribute("password")
                            };
                            break;

                        case "HttpHeader":
                            if (Authentication.HttpHeaders == null)
                            {
                                Authentication.HttpHeaders = new List<JsonAuthentication.JsonHttpHeaderAuth>();
                            }

                            Authentication.HttpHeaders.Add(new JsonAuthentication.JsonHttpHeaderAuth
                            {
                                Name = reader.GetAnyAttribute("name"),
                                Value = reader.GetAnyAttribute("value")
                            });

                            break;

                        case "AuthorizationHeader":
                            // A missing or empty type attribute falls back to "Bearer", the same
                            // as the class default.
                            Authentication.AuthorizationHeader = new JsonAuthentication.JsonAuthorizationHeader
                            {
                                Type = string.IsNullOrEmpty(reader.GetAnyAttribute("type")) ? "Bearer" : reader.GetAnyAttribute("type"),
                                Token = reader.GetAnyAttribute("token")
                            };
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Only Action and Writer children count. The datasource is returned even when it has
        /// neither, which leaves both pipelines empty.
        /// </summary>
        private JsonDatasource ParseConnectorDatasource(string name, XmlReader reader)
        {
            var datasource = new JsonDatasource { Name = name };

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Action":
                            ParseAction(reader.GetAnyAttribute("name"), reader.ReadSubtree(), datasource);
                            break;

                        case "Writer":
                            ParseWriter(datasource, reader.GetAttribute("name"), reader.ReadSubtree());
                            break;
                    }
                }
            }

            return datasource;
        }

        /// <summary>
        /// Each recognised step element is read whole with ReadOuterXml and given to its action
        /// class. That object's Process method is then registered under the action name, so the
        /// order of steps in the XML is the order of the pipeline.
        /// </summary>
        private void ParseAction(string name, XmlReader reader, JsonDatasource datasource)
        {
            // ReadOuterXml already moves to the node after the step, so the reader advances
            // explicitly only when no step was consumed.
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "StaticSchemaMap":
                            datasource.Use(name, new ActionStaticSchemaMap(reader.ReadOuterXml()).Process);
                            break;

                        case "PagingRequest":
                            datasource.Use(name, new ActionPagingRequest(reader.ReadOuterXml()).Process);
                            break;

                        case "Fetch":
                        // Fetch and FetchRequest both build the same action.
                        case "FetchRequest":
                            datasource.Use(name, new ActionFetchRequest(reader.ReadOuterXml()).Process);
                            break;

                        case "DataTableTransform":
                            datasource.Use(name, new ActionDataTableTransform(reader.ReadOuterXml()).Process);
                            break;

                        case "Delay":
                            datasource.Use(name, new ActionDelay(reader.ReadOuterXml()).Process);
                            break;

                        case "ReadFile":
                            datasource.Use(name, new ActionReadFile(reader.ReadOuterXml()).Process);
                            break;

                        // An unrecognised element is entered rather than skipped, so its children
                        // are still examined. The first element met is the Action wrapper itself,
                        // which lands here. A FetchRequest inside an unknown wrapper element is
                        // still registered.
                        default:
                            reader.Read();
                            break;
                    }
                }
                else
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// The writer name is stored first. A repeated AddItem, UpdateItem or DeleteItem element
        /// replaces the earlier one, and an operation that is absent stays null.
        /// </summary>
        private void ParseWriter(JsonDatasource datasource, string name, XmlReader reader)
        {
            datasource.Writer = name;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "AddItem":
                            datasource.AddItem = new JsonOperation
                            {
                                Method = reader.GetAttribute("method") ?? "POST",
                                Url = reader.GetAttribute("url"),
                                Path = reader.GetAttribute("path"),
                                Mode = GetOperationMode(reader.GetAttribute("mode")),
                                Identifiers = GetIdentifierColumns(reader.GetAnyAttribute("identifier-columns", "identifiercolumns")),
                            };
                            break;

                        case "UpdateItem":
                            datasource.UpdateItem = new JsonOperation
                            {
                                Method = reader.GetAttribute("method") ?? "PUT",
                                Url = reader.GetAttribute("url"),
                                Path = reader.GetAttribute("path"),
                                Mode = GetOperationMode(reader.GetAttribute("mode")),
                                Identifiers = GetIdentifierColumns(reader.GetAnyAttribute("identifier-columns", "identifiercolumns")),
                            };
                            break;

                        case "DeleteItem":
                            datasource.DeleteItem = new JsonOperation
                            {
                                Method = reader.GetAttribute("method") ?? "DELETE",
                                Url = reader.GetAttribute("url"),
                                Path = reader.GetAttribute("path"),
                                Mode = GetOperationMode(reader.GetAttribute("mode")),
                                Identifiers = GetIdentifierColumns(reader.GetAnyAttribute("identifier-columns", "identifiercolumns")),
                            };
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Matching ignores case, so "upsert" and "Upsert" give the same value. A null, empty or
        /// unknown mode gives Default. Enum.TryParse also accepts numeric strings.
        /// </summary>
        private JsonOperationMode GetOperationMode(string value)
        {
            if (Enum.TryParse<JsonOperationMode>(value, true, out JsonOperationMode mode)){
                return mode;
            }
            return JsonOperationMode.Default;
        }

        /// <summary>
        /// Returns an empty array rather than null when no columns are given. Split does not trim,
        /// so "id, code" gives "id" and " code" with a leading space.
        /// </summary>
        private string[] GetIdentifierColumns(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new string[] { };
            }
            return value.Split(',');
        }
    }
}
