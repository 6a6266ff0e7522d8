/*
 * Report of where settings, connections, triggers and groups are used. The string lists hold
 * names. The dictionaries map a name to what uses it: steps and triggers for settings and
 * connections, and projects for triggers and groups. The Get...Count methods turn a name into a
 * count and return 0 for a name not in the dictionary.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.Entities
{
    public class UsageReport
    {
        public IList<string> AllSettings { get; set; } = new List<string>();

        public IList<string> AllConnections { get; set; } = new List<string>();

        public IList<string> MissingConnections { get; set; } = new List<string>();

        public IList<string> AllTriggers { get; set; } = new List<string>();

        public IList<string> AllGroups { get; set; } = new List<string>();

        /// <summary>
        /// The default dictionaries use the default string comparer, so name lookups are
        /// case-sensitive.
        /// </summary>
        public IDictionary<string, UsageItem> Connections { get; set; } = new Dictionary<string, UsageItem>();

        public IDictionary<string, UsageItem> Settings { get; set; } = new Dictionary<string, UsageItem>();

        public IDictionary<string, IList<UsageProjectItem>> Triggers { get; set; } = new Dictionary<string, IList<UsageProjectItem>>();

        public IDictionary<string, IList<UsageProjectItem>> Groups { get; set; } = new Dictionary<string, IList<UsageProjectItem>>();

        public int GetSettingCount(string name)
        {
            // Counts steps plus triggers: 2 steps and 1 trigger give 3. With the default
            // Dictionary, a null name throws ArgumentNullException.
            if (Settings.TryGetValue(name, out var value))
            {
                return value.Steps.Count + value.Triggers.Count;
            }
            return 0;
        }

        public int GetConnectionCount(string name)
        {
            if (Connections.TryGetValue(name, out var value))
            {
                return value.Steps.Count + value.Triggers.Count;
            }
            return 0;
        }

        public int GetTriggerCount(string name)
        {
            // Counts the projects listed under the name.
            if (Triggers.TryGetValue(name, out var value))
            {
                return value.Count;
            }
            return 0;
        }

        public int GetGroupCount(string name)
        {
            if (Groups.TryGetValue(name, out var value))
            {
                return value.Count;
            }
            return 0;
        }
    }

    /// <summary>
    /// The steps and triggers that use one setting or connection. Both lists start empty.
    /// </summary>
    public class UsageItem
    {
        public IList<UsageStepItem> Steps { get; set; } = new List<UsageStepItem>();
        public IList<UsageTriggerItem> Triggers { get; set; } = new List<UsageTriggerItem>();
    }

    /// <summary>
    /// Minimal reference to a project by ID and name.
    /// </summary>
    public class UsageProjectItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class UsageTriggerItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
