// Stand-in for the automation server (see ServerStandIn.cs): serves the agent API on 127.0.0.1 for a try of the agent.
using System;
using System.Threading;

namespace Belverel.Console.ServerStandIn
{
    /// <summary>
    /// ServerStandIn port key agent [ActionType ConfigurationXml]...: serves the agent named agent with one
    /// AgentService and one AgentMaintenanceService, queues the steps given and prints what the agent reports.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                System.Console.Error.WriteLine("usage: Belverel.Console.ServerStandIn.exe <port> <messageSignatureKey> <agentName> [<stepType> <configurationXml>]...");
                return 2;
            }

            using (var server = new ServerStandIn(int.Parse(args[0]), args[1]))
            {
                server.AddService(1, args[2], "Agent Service", "Belverel.Console.Services.AgentService, Belverel.Console.Services");
                server.AddService(2, args[2], "Agent Maintenance Service", "Belverel.Console.Services.AgentMaintenanceService, Belverel.Console.Services");

                for (var i = 3; i + 1 < args.Length; i += 2)
                    server.EnqueueStep(args[i], args[i + 1]);

                System.Console.WriteLine($"listening on {server.Url}");
                var seen = 0;
                var logs = 0;
                var unknown = 0;
                while (true)
                {
                    var ends = server.EndOperations.ToArray();
                    for (; seen < ends.Length; seen++)
                        System.Console.WriteLine("endoperation " + ends[seen].ToString(Newtonsoft.Json.Formatting.None));
                    var entries = server.LogEntries.ToArray();
                    for (; logs < entries.Length; logs++)
                        System.Console.WriteLine("log " + entries[logs].ToString(Newtonsoft.Json.Formatting.None));
                    var requests = server.UnknownRequests.ToArray();
                    for (; unknown < requests.Length; unknown++)
                        System.Console.WriteLine("404 " + requests[unknown]);
                    Thread.Sleep(500);
                }
            }
        }
    }
}
