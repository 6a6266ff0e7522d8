/*
 * Request data naming the agent and the dependency for a service install.
 */
namespace Belverel.Console.Library.ApiModels
{
    public class BeginAgentServiceInstallRequest
    {
        public string AgentName { get; set; }
        public string DependencyName { get; set; }
    }
}
