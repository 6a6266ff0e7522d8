/*
 * Writes the expanded Text and then the current element's JSON to the trace listeners. It leaves
 * the element stack as it found it and then calls next directly.
 */
using Belverel.DataSync;
using System;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace Belverel.DataSync.Providers.Json.Actions
{
    class ActionTraceElement : ActionBase
    {
        public string Text { get; set; }

        public ActionTraceElement(string xml) : base(xml)
        {
            ReadXml(xml, reader =>
            {
                if (reader.Name == "TraceElement")
                {
                    Text = reader.GetAnyAttribute("text", "name");
                    return true;
                }

                return false;
            });
        }

        public override void Process(JsonDataContext context, Action next)
        {
            // The element is popped only to read it and is pushed back below, so the stack is
            // unchanged.
            var source = (context.Elements.Count > 0) ? context.Elements.Pop() : null;

            if (!string.IsNullOrEmpty(Text))
            {
                // Expanded with the plain parameters, without the element's property values.
                System.Diagnostics.Trace.WriteLine(Expand(Text, context.Parameters));
            }

            if (source != null)
            {
                System.Diagnostics.Trace.WriteLine(source.ToString());                
                context.Elements.Push(source);
            }
            
            next();
        }
    }
}
