/*
 * Serializable record of a service on an agent: its name and type, start mode, status, start and
 * checkpoint times, the identity it runs as, and a dependency name.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class Service
    {
        public int ID { get; set; }

        public string AgentName { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public ServiceStartMode StartMode { get; set; }

        public ServiceStatus Status { get; set; }

        public DateTime? StartedAt { get; set; }

        public DateTime? CheckPointAt { get; set; }

        public string RunningAs { get; set; }

        public string DependencyName { get; set; }
    }
}
