/*
 * Reads an XML mapping description into a MappingDefinition. ParseText and ParseUri each build an
 * XmlReader with no resolver and pass it to ReadModel, which scans the elements in one pass and,
 * by element name, sets the definition's name and label, adds TextPair entries to Fields, adds
 * filter objects to Filters, or builds a ProviderConnectionInfo that goes into Sorts. The contents
 * of a connection become a tree of ProjectNode objects through the ReadNodes overloads, which call
 * CreateNode for each element and recurse into the children of each node it returns.
 */
using System.IO;
using System.Xml;

/// <summary>
/// Builds a MappingDefinition from XML. External resolution is turned off on every reader, so DTDs
/// and entities are never fetched.
/// </summary>
internal sealed class XmlModelReader
{
    /// <summary>
    /// Parses the specified XML text.
    /// </summary>
    /// <param name="text">The XML text.</param>
    /// <returns></returns>
    public static MappingDefinition ParseText(string text)
    {
        // ReadModel returns a finished MappingDefinition, so nothing is read from the XmlReader or
        // the StringReader after the using blocks dispose them.
        using (StringReader sr = new StringReader(text))
        {
            var settings = new XmlReaderSettings { XmlResolver = null };

            using (var reader = XmlReader.Create(sr, settings))
            {
                return ReadModel(reader);
            }
        }
    }

    public static MappingDefinition ParseUri(string value)
    {
        // The string goes straight to XmlReader.Create as a URI, so the reader opens the resource
        // itself, and the using block closes it once ReadModel returns.
        var uri = value;
        var readerSettings = new XmlReaderSettings{ XmlResolver = null };
        using (var reader = XmlReader.Create(uri, readerSettings))
        {
            return ReadModel(reader);
        }
    }

    public static MappingDefinition ReadModel(XmlReader reader)
    {
        // One definition collects every match in the document; input with no known elements
        // returns it as the constructor left it.
        var v = new MappingDefinition();

        // Element names are matched on each element without checking depth, so a known name is
        // picked up wherever it appears in the document.
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.Name == StringLookup.o(-85493074))
                {
                    // GetAttribute returns null for a missing attribute, so SetName and SetLabel
                    // can receive null.
                    v.SetName(reader.GetAttribute(StringLookup.o(-85470144)));
                    v.SetLabel(reader.GetAttribute(StringLookup.o(-85493058)));
                }

                // Each matching element adds its own TextPair, so repeated elements give repeated
                // entries in document order.
                if (reader.Name == StringLookup.o(-85468009))
                {
                    var d = v.Fields;
                    var def = new TextPair();
                    def.SetFirstText(reader.GetAttribute(StringLookup.o(-85470144)));
                    def.SetSecondText(reader.GetAttribute(StringLookup.o(-85491361)));

                    d.Add(def);
                }

                if (reader.Name == StringLookup.o(-85492471))
                {
                    // ReadSubtree reads only the children of this element, and the outer reader
                    // resumes after it.
                    var elementP = reader.ReadSubtree();
                    while (elementP.Read())
                    {
                        // Each matching child element adds a new filter object, and none of the
                        // element's attributes are read.
                        if (elementP.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == StringLookup.o(-85492285))
                            {
                                v.Filters.Add(new DefaultSourceAction());
                            }

                            if (reader.Name == StringLookup.o(-85493205))
                            {
                                v.Filters.Add(new DefaultSetupStep());
                            }

                            if (reader.Name == StringLookup.o(-85493223))
                            {
                                v.Filters.Add(new TextValue());
                            }

                            if (reader.Name == StringLookup.o(-85493016))
                            {
                                v.Filters.Add(new DefaultComponent());
                            }
                        }
                    }
                }

                if (reader.Name == StringLookup.o(-85491707))
                {
                    // The name attribute is read while the outer reader still sits on the
                    // connection element, before the subtree reader moves it forward.
                    var connection = new ProviderConnectionInfo { Name = reader.GetAttribute(StringLookup.o(-85470144)) };
                    XmlReader connectionReader = reader.ReadSubtree();
                    while (connectionReader.Read())
                    {
                        if (connectionReader.NodeType == XmlNodeType.Element)
                        {
                            if (connectionReader.Name == StringLookup.o(-85491692) && connectionReader.GetAttribute(StringLookup.o(-85470144)) == StringLookup.o(-85491544))
                            {
                                // The inner XML of the element is wrapped in a synthetic root
                                // before parsing, so content with several top-level elements still
                                // parses as one document.
                                ReadNodes((ProjectNode)connection.Source, reader.ReadSubtree());
                            }

                            if (connectionReader.Name == StringLookup.o(-85491692) && connectionReader.GetAttribute(StringLookup.o(-85470144)) == StringLookup.o(-85471080))
                            {
                                ReadNodes((ProjectNode)connection.Target, reader.ReadSubtree());
                            }
                        }
                    }
                    // The connection is added once its subtree has been read, even when neither of
                    // the two matching child elements was found.
                    v.Sorts.Add(connection);
                }
            }
        }

        return v;
    }

    /// <summary>
    /// Null or empty text adds nothing to the parent.
    /// </summary>
    private static void ReadNodes(ProjectNode parent, string xml)
    {
        if (!string.IsNullOrEmpty(xml))
        {
            using (var reader = new XmlTextReader(new StringReader(StringLookup.o(-85493112) + xml + StringLookup.o(-85493118))))
            {
                // The resolver is cleared before the first Read, so the wrapped text is parsed
                // without external resolution.
                reader.XmlResolver = null;
                ReadNodes(parent, reader);
            }
        }
    }

    private static void ReadNodes(ProjectNode parent, XmlReader reader)
    {
        // ReadInnerXml leaves the reader on the node after the element's end tag. The flag makes
        // the next pass test that node instead of calling Read again. For "<a><b/></a><c/>", after
        // a's inner XML is read the reader is already on c, and without the flag c would be
        // skipped.
        bool advanced = false;
        while (advanced || reader.Read())
        {
            advanced = false;
            if (reader.NodeType == XmlNodeType.Element)
            {
                // Unknown element names give null and are skipped together with their contents.
                ProjectNode node = CreateNode(reader.Name, reader);
                if (node != null)
                {
                    // An empty element has no inner XML, so it is added with no recursion, and the
                    // next Read moves past it.
                    if (reader.IsEmptyElement)
                    {
                        parent.GetChildren().Add(node);
                    }
                    else
                    {
                        parent.GetChildren().Add(node);
                        // Child elements are parsed recursively from the inner XML of their
                        // parent.
                        ReadNodes(node, reader.ReadInnerXml());
                        advanced = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Names are tested in a fixed order and the first match wins. Most nodes get the element name
    /// plus, for some, one attribute value, while PreconfiguredSource and SortOrderElement receive
    /// only an attribute value. A missing attribute arrives as null.
    /// </summary>
    private static ProjectNode CreateNode(string name, XmlReader reader)
    {
        if (name == StringLookup.o(-85491532))
            return new MappingSet(name);

        if (name == StringLookup.o(-85493097))
            return new ValidationError(name);

        if (name == StringLookup.o(-85491477))
            return new NamedDataSource(name, reader.GetAttribute(StringLookup.o(-85470123)));

        if (name == StringLookup.o(-85491457))
            return new ReadOnlyItem(name);

        if (name == StringLookup.o(-85492893))
            return new DurationItem(name);

        if (name == StringLookup.o(-85492873))
            return new NamedTypeHolder(name);

        if (name == StringLookup.o(-85460371))
            return new PreconfiguredSource(reader.GetAttribute(StringLookup.o(-85470144)));

        if (name == StringLookup.o(-85492923))
            return new SortOrderElement(reader.GetAttribute(StringLookup.o(-85492907)));

        if (name == StringLookup.o(-85491493))
            return new NamedSettingEntry(name, reader.GetAttribute(StringLookup.o(-85491514)));

        return null;
    }
}
