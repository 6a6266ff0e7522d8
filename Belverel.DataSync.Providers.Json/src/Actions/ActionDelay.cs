/*
 * Pauses by blocking the current thread for a configured time before calling the continuation.
 */
using System;
using System.Threading;

namespace Belverel.DataSync.Providers.Json.Actions
{
    internal class ActionDelay : ActionBase
    {
        /// <summary>
        /// Defaults to one second. A missing or unparsable timeout attribute keeps the default,
        /// while "00:00:05" sets five seconds.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(1);

        public ActionDelay(string xml) : base(xml)
        {
            ReadXml(xml, reader =>
            {
                if (reader.Name == "Delay")
                {
                    if (TimeSpan.TryParse(reader.GetAnyAttribute("timeout"), out var ts))
                    {
                        Timeout = ts;
                    }

                    return true;
                }

                return false;
            });
        }

        public override void Process(JsonDataContext context, Action next)
        {
            Thread.Sleep(Timeout);
            next();
        }
    }
}
