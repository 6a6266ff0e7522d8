/*
 * Reads provider descriptions from an XML file and answers display questions about data sync
 * project parameters: a provider's display name, whether a parameter value should be shown, and
 * how its value should be rendered. Constructing DataSyncProjectMetadata hands it to
 * DataSyncProjectMetadataRepository.Load, which streams the file, cuts out each Provider element
 * and parses it with LoadProvider into a DataSyncProjectProviderInfo keyed by provider type. The
 * query methods then only read that Providers dictionary, matching types and parameter names
 * case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Belverel.Console.Web.Library
{
    public class DataSyncProjectMetadata
    {
        /// <summary>
        /// Keyed by each provider's Type attribute; the case-insensitive comparer means lookups and
        /// duplicate detection ignore case, so "Sql" and "SQL" are the same key.
        /// </summary>
        public IDictionary<string, DataSyncProjectProviderInfo> Providers = new Dictionary<string, DataSyncProjectProviderInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loading happens here, so the repository's SourceXmlFile must already be set; any read or
        /// parse error propagates out of the constructor.
        /// </summary>
        public DataSyncProjectMetadata(DataSyncProjectMetadataRepository repository)
        {
            repository.Load(this);
        }

        /// <summary>
        /// Falls back to returning the type itself when it is null or has no provider entry.
        /// </summary>
        public string GetDisplayName(string type)
        {
            if (type != null && Providers.ContainsKey(type))
            {
                return Providers[type].Name;
            }

            return type;
        }

        /// <summary>
        /// Empty values are never shown. For a known type, a matching Parameter entry with no When
        /// hides the parameter outright; with When it hides only that value, e.g. When="None" hides
        /// value "none" but shows "Full". Anything not hidden returns true.
        /// </summary>
        public bool ShowParameter(string type, string parameter, string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            if (Providers.ContainsKey(type))
            {
                foreach (var pinfo in Providers[type].HideParameters)
                {
                    if (pinfo.Name.Equals(parameter, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!String.IsNullOrEmpty(pinfo.When))
                        {
                            if (pinfo.When.Equals(value, StringComparison.OrdinalIgnoreCase))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }

                    }
                }
            }

            return true;
        }

        public string ApplyTransform(string type, string parameter, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                if (Providers.ContainsKey(type))
                {
                    foreach (var pinfo in Providers[type].TransformParameters)
                    {
                        if (pinfo.Name.Equals(parameter, StringComparison.OrdinalIgnoreCase))
                        {
                            // An unrecognised Transform name matches no case and the loop moves on
                            // to later entries; if none apply, the value is returned untouched.
                            switch (pinfo.Transform)
                            {
                                case "ODBCConnectionStringPassword":
                                    return Belverel.Console.Library.StringHelper.AsODBCConnectionStringForDisplay(value);
                                case "ConnectionStringPassword":
                                    return Belverel.Console.Library.StringHelper.AsDBConnectionStringForDisplay(value);
                                case "FormatXml":
                                    return Belverel.Console.Library.StringHelper.TryFormatXml(value);
                            }
                        }
                    }
                }
            }

            return value;
        }
    }

    public class DataSyncProjectMetadataRepository
    {
        public string SourceXmlFile { get; set; }

        public void Load(DataSyncProjectMetadata store)
        {
            using (System.IO.StreamReader sr = new System.IO.StreamReader(SourceXmlFile))
            {
                XmlTextReader reader = new XmlTextReader(sr);
                // Stops the reader from fetching external DTDs or entities referenced by the file.
                reader.XmlResolver = null;
                reader.Read();
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Provider", StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadOuterXml already advances past the element, so the loop continues
                        // without calling Read, which would skip the next node.
                        DataSyncProjectProviderInfo provider = LoadProvider(reader.ReadOuterXml());
                        if (provider != null)
                        {
                            // Dictionary.Add throws on a repeated provider Type (compared
                            // case-insensitively), so each Type must appear once in the file.
                            store.Providers.Add(provider.Type, provider);
                        }

                        continue;
                    }

                    reader.Read();
                }
            }
        }

        private DataSyncProjectProviderInfo LoadProvider(string xmlfragment)
        {
            DataSyncProjectProviderInfo provider = new DataSyncProjectProviderInfo()
            {
                HideParameters = new List<DataSyncProjectProviderParameterInfo>(),
                TransformParameters = new List<DataSyncProjectProviderTransformParameterInfo>()
            };

            using (System.IO.StringReader sr = new System.IO.StringReader(xmlfragment))
            {
                XmlTextReader reader = new XmlTextReader(sr);
                reader.Read();
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name.Equals("Provider", StringComparison.OrdinalIgnoreCase))
                        {
                            // Type and Name come from the Provider element's attributes; nested
                            // elements supply the parameter lists.
                            provider.Type = Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(reader, "Type");
                            provider.Name = Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(reader, "Name");
                        }

                        if (reader.Name.Equals("Parameter", StringComparison.OrdinalIgnoreCase))
                        {
                            // The object initializer runs in order, so When is read from the
                            // attributes before ReadElementContentAsString consumes the element
                            // and moves the reader on; continue avoids an extra Read that would
                            // skip a sibling.
                            provider.HideParameters.Add(new DataSyncProjectProviderParameterInfo()
                            {
                                When = Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(reader, "When"),
                                Name = reader.ReadElementContentAsString()
                            });
                            continue;
                        }
                        else if (reader.Name.Equals("TransformParameter", StringComparison.OrdinalIgnoreCase))
                        {
                            // Same ordering as above: the Transform attribute first, then the
                            // element text as Name.
                            provider.TransformParameters.Add(new DataSyncProjectProviderTransformParameterInfo()
                            {
                                Transform = Belverel.Console.Library.XmlHelper.GetAttributeVal<string>(reader, "Transform"),
                                Name = reader.ReadElementContentAsString()
                            });
                            continue;
                        }
                    }

                    reader.Read();
                }
            }

            return provider;
        }
    }

    public class DataSyncProjectProviderInfo
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public List<DataSyncProjectProviderParameterInfo> HideParameters { get; set; }
        public List<DataSyncProjectProviderTransformParameterInfo> TransformParameters { get; set; }
    }

    public class DataSyncProjectProviderParameterInfo
    {
        public string Name { get; set; }
        public string When { get; set; }
    }

    public class DataSyncProjectProviderTransformParameterInfo
    {
        public string Name { get; set; }
        public string Transform { get; set; }
    }
}
