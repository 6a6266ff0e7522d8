/*
 * Builds a chain of actions from an XML fragment and runs them in document order, giving each step
 * a continuation that starts the next one. The constructor visits elements of the given XML and
 * wraps each one's inner XML in a synthetic root. ApplyChildActions then maps each recognised
 * element name to an action and appends that action's Process method to Pipeline. Process runs
 * Pipeline from index 0 and calls its own next only after that chain returns, so nested actions
 * can sit inside an outer pipeline. A step that never calls its continuation ends the rest of the
 * chain. The outer next still runs after that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Belverel.DataSync.Providers.Json.Actions
{
    internal abstract class ActionBase
    {
        public IList<Action<JsonDataContext, Action>> Pipeline { get; private set; } = new List<Action<JsonDataContext, Action>>();

        public ActionBase(string xml)
        {
            if (!string.IsNullOrEmpty(xml))
            {
                var reader = CreateXmlReader(xml);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // The synthetic root keeps the fragment well formed when the element holds
                        // several sibling action elements.
                        ApplyChildActions("<ActionBase>" + reader.ReadInnerXml() + "</ActionBase>");
                    }
                }
            }
        }
        
        protected void ApplyChildActions(string xml)
        {
            if (!string.IsNullOrEmpty(xml))
            {
                var reader = CreateXmlReader(xml);
                // This first Read lands on the wrapper root. The root matches no action name, so
                // the loop steps into its children.
                reader.Read();
                // ReadOuterXml already moves past the element it reads, so the loop advances by
                // hand and tests EOF instead of calling Read again.
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Each matched element is built from its own outer XML. Unknown elements
                        // are stepped into with Read, so recognised actions nested inside them are
                        // still added.
                        if (reader.Name == "Fetch")
                            Pipeline.Add(new ActionFetchRequest(reader.ReadOuterXml()).Process);

                        else if (reader.Name == "DataTableTransform")
                            Pipeline.Add(new ActionDataTableTransform(reader.ReadOuterXml()).Process);

                        else if (reader.Name == "ForEach") 
                            Pipeline.Add(new ActionForEach(reader.ReadOuterXml()).Process);

                        else if (reader.Name == "Column") 
                            Pipeline.Add(new ActionColumn(reader.ReadOuterXml()).Process);

                        else if (reader.Name == "TraceElement")
                            Pipeline.Add(new ActionTraceElement(reader.ReadOuterXml()).Process);

                        else if (reader.Name == "PagingRequest") 
                            Pipeline.Add(new ActionPagingRequest(reader.ReadOuterXml()).Process);

                        else if (reader.Name == "Delay") 
                            Pipeline.Add(new ActionDelay(reader.ReadOuterXml()).Process);
                        
                        else if (reader.Name == "ReadFile") 
                            Pipeline.Add(new ActionReadFile(reader.ReadOuterXml()).Process);

                        else
                            reader.Read();
                    }
                    else
                        reader.Read();
                }
            }
        }

        public virtual void Process(JsonDataContext context, Action next)
        {
            InternalProcess(context, 0);
            next();
        }

        /// <summary>
        /// Each step is called with a continuation that runs the step at index + 1. With three
        /// steps, step 0's continuation runs step 1, step 1's runs step 2, and step 2's does
        /// nothing.
        /// </summary>
        protected void InternalProcess(JsonDataContext context, int index)
        {
            if (Pipeline.Count > index)
            {
                Pipeline[index](context, () =>
                {
                    if (index < Pipeline.Count - 1)
                        InternalProcess(context, index + 1);
                });
            }
        }

        protected XmlReader CreateXmlReader(string xml)
        {
            // A null XmlResolver stops the reader from fetching external entities or DTDs named in
            // the XML.
            return XmlReader.Create(new StringReader(xml), new XmlReaderSettings { XmlResolver = null });
        }

        protected void ReadXml(string xml, Func<XmlReader, bool> element)
        {
            var reader = CreateXmlReader(xml);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // The callback returns true to stop the scan early; otherwise every element is
                    // offered to it.
                    if (element(reader) == true)
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces every "{key}" with its value, one key at a time. For example, "/users/{id}"
        /// with id=42 gives "/users/42". A null or empty value comes back unchanged.
        /// </summary>
        protected string Expand(string value, IDictionary<string, string> parameters)
        {
            if (!string.IsNullOrEmpty(value))
            {
                foreach (var key in parameters.Keys)
                {
                    value = value.Replace("{" + key + "}", parameters[key]);
                }
            }
            return value;
        }
    }
}
