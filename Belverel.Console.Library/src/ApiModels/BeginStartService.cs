/*
 * Messages that register and stop an agent service. The start response returns the services
 * assigned to the agent, along with its notification endpoint, filter, version and timing limits.
 */
using Belverel.DataSync.Serializers;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("StartServiceRequest", "")]
    public class StartServiceRequest
    {
        public string AgentName { get; set; }

        public string Context { get; set; }

        public string MachineName { get; set; }

        public string VersionString { get; set; }
    }

    [SupportsXsDynamicSerializer("StartServiceResponse", "")]
    public class StartServiceResponse
    {
        /// <summary>
        /// Initialized to an empty list, so a response built here has no null Services list.
        /// </summary>
        public List<ServiceDescription> Services { get; set; } = new List<ServiceDescription>();

        public Guid InstanceId { get; set; }

        public string Filter { get; set; }

        public string NotificationUrl { get; set; }

        public string NotificationHub { get; set; }

        /// <summary>
        /// Defaults to true unless it is set to false.
        /// </summary>
        public bool Start { get; set; } = true;

        public string DependencyName { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// Holds milliseconds: the default of TimeSpan.FromSeconds(10) gives 10000.
        /// </summary>
        public int LongTimeout { get; set; } = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;

        /// <summary>
        /// DateTime.MaxValue is the default when no shutdown time is set.
        /// </summary>
        public DateTime ShutDownAt { get; set; } = DateTime.MaxValue;
    }

    [SupportsXsDynamicSerializer("StopServiceRequest", "")]
    public class StopServiceRequest
    {
        public string AgentName { get; set; }

        public string MachineName { get; set; }
    }

    [SupportsXsDynamicSerializer("StopServiceResponse", "")]
    public class StopServiceResponse
    {
        public bool Success { get; set; }
    }


    [SupportsXsDynamicSerializer("ServiceDescription", "")]
    public class ServiceDescription
    {
        public int ID { get; set; }

        public string AgentName { get; set; }

        public string DependencyName { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

    }
}
