/*
 * Fires a trigger from the end time of the latest failed run that DataService reports. The trigger
 * has no settings, so its stored configuration is always an empty Trigger element.
 */
using System;

using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    public class OuvviProjectErrorTriggerData
    {
    }

    [Designer(DisplayName = "Ouvvi Project Error Trigger", Description = "Trigger that runs when a project fails.")]
    public class OuvviProjectErrorTrigger : TriggerHandler, ITriggerData<OuvviProjectErrorTriggerData>
    {
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            // Returns that failure's end time as a UTC file time. It returns 0 when there is no
            // failure or the failure has no end time yet.
            LogInstance li = DataService.InstanceGetLatestFailure();

            if (li is not null)
            {
                if (li.EndTime.HasValue)
                {
                    return li.EndTime.Value.ToFileTimeUtc();
                }
            }

            return 0;
        }
 
        /// <summary>
        /// Any message yields empty settings, since there is nothing to read.
        /// </summary>
        public OuvviProjectErrorTriggerData TransformMessage(string message)
        {
            OuvviProjectErrorTriggerData ret = new();

            return ret;
        }

        public string TransformMessage(OuvviProjectErrorTriggerData message)
        {
            return "<Trigger />";
        }
    }
}
