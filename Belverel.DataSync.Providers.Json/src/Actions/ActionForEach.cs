/*
 * Runs the nested steps once for each token selected from the top element of the context's element
 * stack. Each item sits on top of the stack while the nested steps run, and for that time the
 * loop's prefix is placed in the shared parameters. After the loop, the original top element and
 * any enclosing loop's prefix are restored before the continuation runs.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Belverel.DataSync.Providers.Json.Actions
{
    internal class ActionForEach : ActionBase
    {
        public string ElementPath { get; set; }

        public string Prefix { get; set; }

        public ActionForEach(string xml) : base(xml)
        {
            ReadXml(xml, reader =>
            {
                if (reader.Name == "ForEach")
                {
                    ElementPath = reader.GetAnyAttribute("path");
                    Prefix = reader.GetAnyAttribute("name","prefix");
                    return true;
                }

                return false;
            });
        }

        public override void Process(JsonDataContext context, Action next)
        {
            var topElement = context.Elements.Count > 0 ? context.Elements.Pop() : null;
            // Captured before the loop so that an enclosing loop's prefix can be put back in the
            // finally block.
            var outerPrefix = context.Parameters.TryGetValue("ForEach.Prefix", out var p) ? p : null;

            try
            {
                if (topElement != null)
                {
                    var results = string.IsNullOrEmpty(ElementPath) ? topElement : topElement.SelectToken(ElementPath);

                    // A path that matches nothing gives an empty array and so no iterations; for a
                    // JSON object, the items are its properties.
                    foreach (var element in results ?? new JArray())
                    {
                        context.Elements.Push(element as JToken);

                        try
                        {
                            if (!string.IsNullOrEmpty(Prefix))
                            {
                                // The prefix tells fetch steps to name parameters taken from this
                                // item as "$prefix.name"; without one they are named "$name".
                                context.Parameters["ForEach.Prefix"] = Prefix;
                            }
                            else
                                context.Parameters.Remove("ForEach.Prefix");

                            InternalProcess(context, 0);
                        }
                        finally
                        {
                            // Removes this item in all cases, so the next item is pushed at the
                            // same stack depth.
                            if (context.Elements.Count > 0)
                                context.Elements.Pop();
                        }

                        // A stop request is checked only between items, after the current item has
                        // finished.
                        if (context.StopRequested)
                            break;

                    }
                }
            }
            finally
            {
                if (topElement != null)
                    context.Elements.Push(topElement);

                // The prefix of an enclosing loop, or none, holds again for the steps after this one.
                if (outerPrefix != null)
                    context.Parameters["ForEach.Prefix"] = outerPrefix;
                else
                    context.Parameters.Remove("ForEach.Prefix");
            }

            // Runs after all items, so later steps see the original element and prefix again.
            next();
        }


    }
}
