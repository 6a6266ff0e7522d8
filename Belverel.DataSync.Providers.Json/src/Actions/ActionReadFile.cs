/*
 * Takes the current JSON element off the context stack, copies the parameters and adds that
 * element's scalar properties to the copy, and uses the result to expand the file path. It then
 * reads and parses the file into context.FetchResult and pushes it as the current element for base
 * processing. Afterwards it pops that entry and puts the original element back, even when reading
 * or parsing throws.
 */
using Belverel.DataSync;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Belverel.DataSync.Providers.Json.Actions
{
    class ActionReadFile : ActionBase
    {
        public string Path { get; set; }

        public ActionReadFile(string xml) : base(xml)
        {
            ReadXml(xml, reader =>
            {
                if (reader.Name == "ReadFile")
                {
                    Path = reader.GetAnyAttribute("path");
                    return true;
                }

                return false;
            });
        }

        public override void Process(JsonDataContext context, Action next)
        {
            var source = (context.Elements.Count > 0) ? context.Elements.Pop() : null;

            try
            {
                // A case-insensitive copy, so the added "$" keys never leak into
                // context.Parameters.
                var dictionary = new Dictionary<string, string>(context.Parameters, StringComparer.OrdinalIgnoreCase);
                if (source != null)
                {
                    var prefix = (context.Parameters.TryGetValue("ForEach.Prefix", out var outValue))
                        ? outValue
                        : null;

                    // Nested objects and arrays are skipped, so only scalar values become keys.
                    foreach (var o in source.Children<JProperty>())
                    {
                        if (o == null)
                            continue;
                        if (o.Value.Type == JTokenType.Object)
                            continue;
                        if (o.Value.Type == JTokenType.Array)
                            continue;

                        // With prefix "Row" and property "id" the key is "$Row.id"; with no prefix
                        // it is "$id".
                        var key = string.IsNullOrEmpty(prefix)
                            ? "$" + o.Name
                            : "$" + prefix + "." + o.Name;

                        dictionary[key] = o?.ToObject<string>();
                    }
                }
                // Disposing the reader also closes the stream opened by File.OpenRead.
                using (StreamReader reader = new StreamReader(File.OpenRead(Expand(Path, dictionary))))
                {
                    context.FetchResult = HttpWebRequestHelper.FromJson(reader.ReadToEnd());

                    try
                    {
                        context.Elements.Push(context.FetchResult);

                        base.Process(context, next);
                    }
                    finally
                    {
                        // Undoes the push above, guarded so an empty stack does not throw.
                        if (context.Elements.Count > 0)
                        {
                            context.Elements.Pop();
                        }
                    }
                }
            }
            finally
            {
                if (source != null)
                {
                    context.Elements.Push(source);
                }
            }
        }
    }
}
