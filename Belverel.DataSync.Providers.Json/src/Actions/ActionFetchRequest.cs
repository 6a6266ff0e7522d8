/*
 * Builds an HTTP request from a Fetch XML element and runs the following steps against the JSON
 * reply. The constructor reads these settings once: URL, method, trace and query-cleanup flags,
 * headers, form items and raw body. Process then copies the current element's scalar properties
 * into the shared parameters. It expands the URL, headers and body against them, sends the request
 * by method and pushes the reply onto the element stack. Both the parameters and the stack are
 * restored in finally blocks, so sibling steps see the state that held before this request.
 */
using Belverel.DataSync;
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Linq;

using System.Xml;

namespace Belverel.DataSync.Providers.Json.Actions
{
    /// <summary>
    /// Sends one HTTP request built from templated URL, headers and body, and pushes the parsed
    /// JSON reply for the following steps.
    /// </summary>
    internal class ActionFetchRequest : ActionBase
    {
        /// <summary>
        /// A template that is expanded against the parameters on every Process call, so the stored
        /// value keeps its placeholders between calls.
        /// </summary>
        public string Url { get; set; }

        public string Method { get; set; }

        public string ContentType { get; set; }

        public string BodyContent { get; set; }

        public bool TraceOutput { get; set; }

        /// <summary>
        /// Stays null when the Fetch element has no Headers child, and then no extra request
        /// headers are added.
        /// </summary>
        public IDictionary<string, string> HeaderValues { get; set; }

        /// <summary>
        /// Null unless a Body child exists. When set, it is sent in place of BodyContent, even if
        /// BodyContent is also given.
        /// </summary>
        public IDictionary<string, string> FormValues { get; set; }

        /// <summary>
        /// Set from the remove-empty-query-params attribute. A value that does not parse as a bool
        /// leaves it at true.
        /// </summary>
        public bool RemoveEmptyQueryParameters { get; set; } = true;


        public ActionFetchRequest(string xml) : base(xml)
        {
            // Only the first Fetch element is read; any later one is ignored.
            bool done = false;

            ReadXml(xml, reader =>
            {
                if (reader.Name == "Fetch" && !done)
                {
                    done = true;

                    Url = reader.GetAnyAttribute("url");
                    // The ?? covers a missing attribute, and the empty-string check after ReadXml
                    // covers an attribute given as method="".
                    Method = reader.GetAnyAttribute("method") ?? "GET";

                    if (bool.TryParse(reader.GetAnyAttribute("remove-empty-query-params", "removeemptyparams"), out var rempty))
                    {
                        RemoveEmptyQueryParameters = rempty;
                    }

                    if (bool.TryParse(reader.GetAnyAttribute("trace-response","trace"), out var traceOutput))
                    {
                        TraceOutput = traceOutput;
                    }

                    // Child elements are read inside the same callback so Headers, Body and
                    // BodyContent belong to this Fetch; an unknown child stops the inner read.
                    reader.Read();
                    // Each child handler moves the reader forward itself, because ReadOuterXml and
                    // ReadElementContentAsString both move past the element. Other nodes, such as
                    // whitespace, are skipped by the plain Read.
                    while (!reader.EOF)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Headers")
                            {
                                HeaderValues = GetHeaderValues(reader.ReadOuterXml());
                            }
                            else if (reader.Name == "Body")
                            {
                                // The attribute is read before ReadOuterXml, because after that
                                // call the reader no longer sits on the Body element. If both Body
                                // and BodyContent appear, the later element sets ContentType.
                                ContentType = reader.GetAnyAttribute("content-type", "contentType");
                                FormValues = GetFormValues(reader.ReadOuterXml());
                            }
                            else if (reader.Name == "BodyContent")
                            {
                                ContentType = reader.GetAnyAttribute("content-type", "contentType");
                                // Surrounding whitespace of the body template is trimmed, and the
                                // Trim is skipped when the content is null.
                                BodyContent = reader.ReadElementContentAsString()?.Trim();
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                            reader.Read();
                    }

                    // Returning true ends the scan once this Fetch element's children have been
                    // consumed.
                    return true;
                }

                return false;
            });

            // GET and a JSON content type are the defaults when nothing is given.
            if (string.IsNullOrEmpty(Method))
                Method = "GET";

            if (string.IsNullOrEmpty(ContentType))
                ContentType = "application/json";
        }


        /// <summary>
        /// Collects Item name/value pairs from the Body XML. A repeated name keeps its last value,
        /// and names compare case-sensitively under the default dictionary comparer.
        /// </summary>
        private IDictionary<string, string> GetFormValues(string xml)
        {
            var result = new Dictionary<string, string>();

            ReadXml(xml, reader =>
            {
                if (reader.Name == "Item")
                {
                    result[reader.GetAnyAttribute("name")] = reader.GetAnyAttribute("value");
                }

                return false;
            });

            return result;
        }

        /// <summary>
        /// Same pattern for Header elements. The values stay templates here and are expanded per
        /// request in Process.
        /// </summary>
        private IDictionary<string, string> GetHeaderValues(string xml)
        {
            var result = new Dictionary<string, string>();

            ReadXml(xml, reader =>
            {
                if (reader.Name == "Header")
                {
                    result[reader.GetAnyAttribute("name")] = reader.GetAnyAttribute("value");
                }

                return false;
            });

            return result;
        }

        public override void Process(JsonDataContext context, Action next)
        {
            var topElement = context.Elements.Count > 0 ? context.Elements.Pop() : null;

            try
            {
                // A copy of the parameters is kept so values added from the current element are
                // undone after this request and its following steps finish.
                var previousParameters = new Dictionary<string, string>(context.Parameters, StringComparer.OrdinalIgnoreCase);
                // parameters is the same dictionary as context.Parameters. Values written below
                // are therefore seen by Expand and by child steps until the copy is put back.
                var parameters = context.Parameters;

                if (topElement != null)
                {
                    var prefix = context.Parameters.TryGetValue("ForEach.Prefix", out var p) ? p : null;

                    // Only scalar properties of the current element become parameters, named
                    // "$name", or "$prefix.name" when a ForEach prefix is set.
                    foreach (var element in topElement.Children<Newtonsoft.Json.Linq.JProperty>().Where(o => o.Value.Type != Newtonsoft.Json.Linq.JTokenType.Object && o.Value.Type != Newtonsoft.Json.Linq.JTokenType.Array))
                    {
                        // A property id with prefix order gives $order.id, and without a prefix it
                        // gives $id. An existing parameter with that name is overwritten while
                        // this request and its children run.
                        var parameterName = string.IsNullOrEmpty(prefix) ? $"${element.Name}" : $"${prefix}.{element.Name}";
                        parameters[parameterName] = element?.ToObject<string>();
                    }
                }

                var request = context.GetWebRequestHelper();

                var url = Expand(Url, parameters);

                // Query parameters left blank after expansion are dropped, e.g. "?a=1&b=" becomes
                // "?a=1".
                if (RemoveEmptyQueryParameters)
                    url = RemoveEmptyParameters(url);

                if (HeaderValues != null)
                {
                    foreach (var headerName in HeaderValues.Keys)
                    {
                        // Header names are passed as stored, and only the values are expanded.
                        request.AddRequestHeader(headerName, Expand(HeaderValues[headerName], parameters));
                    }
                }

                // An unrecognised method sends nothing and leaves FetchResult as it was.
                switch (Method.ToUpper())
                {
                    // The method name is upper-cased before matching, so post and POST both reach
                    // this switch's cases.
                    case "GET":
                        context.FetchResult = request.GetRequestAsJson(url);
                        break;
                    case "POST":
                        // POST, PUT, PATCH and DELETE share one shape. Expanded form values are
                        // sent first if present, then the expanded BodyContent, else a null body.
                        // The string reply is parsed into JSON by FromJson.
                        if (FormValues != null)
                        {
                            // A fresh dictionary per request keeps FormValues holding the
                            // unexpanded templates for later calls.
                            var formBody = new Dictionary<string, string>();

                            foreach (var name in FormValues.Keys)
                            {
                                formBody[name] = Expand(FormValues[name], parameters);
                            }

                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PostRequestAsString(formBody, ContentType, url));
                        }
                        else if (!string.IsNullOrWhiteSpace(BodyContent))
                        {
                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PostRequestAsString(Expand(BodyContent, parameters), ContentType, url));
                        }
                        else
                        {
                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PostRequestAsString((string)null, ContentType, url));
                        }
                        break;
                    case "PUT":
                        if (FormValues != null)
                        {
                            var formBody = new Dictionary<string, string>();

                            foreach (var name in FormValues.Keys)
                            {
                                formBody[name] = Expand(FormValues[name], parameters);
                            }

                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PutRequestAsString(formBody, ContentType, url));
                        }
                        else if (!string.IsNullOrWhiteSpace(BodyContent))
                        {
                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PutRequestAsString(Expand(BodyContent, parameters), ContentType, url));
                        }
                        else
                        {
                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PutRequestAsString((string)null, ContentType, url));
                        }
                        break;
                    case "PATCH":
                        if (FormValues != null)
                        {
                            var formBody = new Dictionary<string, string>();

                            foreach (var name in FormValues.Keys)
                            {
                                formBody[name] = Expand(FormValues[name], parameters);
                            }

                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PatchRequestAsString(formBody, ContentType, url));
                        }
                        else if (!string.IsNullOrEmpty(BodyContent))
                        {
                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PatchRequestAsString(Expand(BodyContent, parameters), ContentType, url));
                        }
                        else
                        {
                            context.FetchResult = HttpWebRequestHelper.FromJson(request.PatchRequestAsString((string)null, ContentType, url));
                        }
                        break;
                    case "DELETE":
                        if (FormValues != null)
                        {
                            var formBody = new Dictionary<string, string>();

                            foreach (var name in FormValues.Keys)
                            {
                                formBody[name] = Expand(FormValues[name], parameters);
                            }

                            context.FetchResult = HttpWebRequestHelper.FromJson(request.DeleteRequestAsString(formBody, ContentType, url));
                            
                        }
                        else if (!string.IsNullOrWhiteSpace(BodyContent))
                        {
                            context.FetchResult = HttpWebRequestHelper.FromJson(request.DeleteRequestAsString(Expand(BodyContent, parameters), ContentType, url));
                        }
                        else
                        {
                            context.FetchResult = HttpWebRequestHelper.FromJson(request.DeleteRequestAsString((string)null, ContentType, url));                            
                        }
                        break;
                }

                try
                {
                    // Tracing needs both an interactive session and the trace-response attribute.
                    // A null reply writes nothing.
                    if (DataSyncSession.IsInteractive && TraceOutput)
                    {
                        if (context.FetchResult != null)
                        {
                            Trace.WriteLine(context.FetchResult.ToString());
                        }
                    }

                    // The reply is pushed so child steps read it as their current element; the
                    // finally block below pops it again.
                    context.Elements.Push(context.FetchResult);

                    // Child steps run here, after the reply is pushed and before the pops in the
                    // finally blocks.
                    base.Process(context, next);
                }
                finally
                {
                    // Reset the parameters back to there original state now.
                    context.Parameters = previousParameters; 

                    // Pop the current element here.
                    if (context.Elements.Count > 0)
                        context.Elements.Pop();
                }
            }
            finally
            {
                // The element is pushed back only after the reply has been popped, so the stack
                // order matches what this step received.
                if (topElement != null)
                    context.Elements.Push(topElement);
            }
        }

        /// <summary>
        /// Relative or unparsable URLs are returned unchanged. Parameters without "=" are dropped
        /// as well as empty ones, and any fragment is lost.
        /// </summary>
        public static string RemoveEmptyParameters(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return url;

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return url;

            // For ?a=1&b=&c&&d=2 the split first drops the empty entry between the two ampersands.
            // The filter then drops b= and c, leaving a=1&d=2.
            var query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Where(param => param.Contains('=') && param.Split('=')[1] != "")
                .ToArray();

            var newQuery = string.Join("&", query);

            // GetLeftPart keeps the scheme, host, port and path but not the query or fragment, so
            // the cleaned query is appended to it.
            var baseUrl = uri.GetLeftPart(UriPartial.Path);

            // When every parameter was dropped, the URL ends without a question mark.
            return !string.IsNullOrEmpty(newQuery) ? $"{baseUrl}?{newQuery}" : baseUrl;
        }
    }
}
