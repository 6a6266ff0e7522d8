/*
 * Reads provider display rules from an XML file into a DataSyncProjectMetadata. Load scans the
 * file for Provider elements at any depth, passes each element's outer XML to LoadProvider, and
 * stores the result under its Type. LoadProvider reads the Type and Name attributes and collects
 * Parameter elements as hide rules and TransformParameter elements as transform rules.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Belverel.Console.Library
{
    public class DataSyncProjectMetadataRepository
    {
        /// <summary>
        /// Path of the XML file, which must be set before Load is called.
        /// </summary>
        public string SourceXmlFile { get; set; }

        public void Load(DataSyncProjectMetadata store)
        {
            using (var sr = new StreamReader(SourceXmlFile))
            {
                XmlTextReader providerReader = new XmlTextReader(sr) { XmlResolver = null };

                providerReader.Read();
                while (!providerReader.EOF)
                {
                    if (providerReader.NodeType == XmlNodeType.Element && providerReader.Name.Equals("Provider", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // ReadOuterXml consumes the whole element and leaves the reader on the
                        // next node, so the loop continues without another Read that could skip an
                        // adjacent Provider.
                        var provider = LoadProvider(providerReader.ReadOuterXml());

                        if (provider != null)
                        {
                            // Add throws ArgumentException when two providers share a Type,
                            // ignoring case.
                            store.Providers.Add(provider.Type, provider);
                        }

                        continue;
                    }

                    providerReader.Read();
                }
            }
        }

        private DataSyncProjectProviderInfo LoadProvider(string xmlfragment)
        {
            // Both lists start empty, so a provider without rules still has non-null lists for
            // DataSyncProjectMetadata to iterate.
            var provider = new DataSyncProjectProviderInfo
            {
                HideParameters = new List<DataSyncProjectProviderParameterInfo>(),
                TransformParameters = new List<DataSyncProjectProviderTransformParameterInfo>()
            };

            using (var sr = new StringReader(xmlfragment))
            {
                XmlTextReader reader = new XmlTextReader(sr) { XmlResolver = null };

                reader.Read();
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Type and Name come from the Provider element itself; the following Read
                        // then moves into its children, where rule elements may sit at any depth.
                        if (reader.Name.Equals("Provider", System.StringComparison.OrdinalIgnoreCase))
                        {
                            provider.Type = XmlHelper.GetAttributeVal<string>(reader, "Type");
                            provider.Name = XmlHelper.GetAttributeVal<string>(reader, "Name");
                        }

                        if (reader.Name.Equals("Parameter", System.StringComparison.OrdinalIgnoreCase))
                        {
                            // Initializer order matters here: When is read from the attributes
                            // before ReadElementContentAsString moves the reader past the element
                            // and takes its text as the name.
                            provider.HideParameters.Add(new DataSyncProjectProviderParameterInfo {
                                When = XmlHelper.GetAttributeVal<string>(reader, "When"),
                                Name = reader.ReadElementContentAsString()
                            });
                            // ReadElementContentAsString has already advanced the reader, so
                            // continue avoids an extra Read; an element with child elements makes
                            // that call throw.
                            continue;
                        }
                        else if (reader.Name.Equals("TransformParameter", System.StringComparison.OrdinalIgnoreCase))
                        {
                            provider.TransformParameters.Add(new DataSyncProjectProviderTransformParameterInfo
                            {
                                Transform = XmlHelper.GetAttributeVal<string>(reader, "Transform"),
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
}
