/*
 * Response data for a service install: a success flag, the agent and dependency names, the
 * service, authorise, token and redirect URLs, and client ID, secret, resource and scope settings.
 */
namespace Belverel.Console.Library.ApiModels
{
    public class BeginAgentServiceInstallResponse
    {
        public bool Success { get; set; }
        public string AgentName { get; set; }
        public string DependencyName { get; set; }
        public string OuvviServiceUrl { get; set; }
        public string AuthoriseUrl { get; set; }
        public string TokenUrl { get; set; }
        /// <summary>
        /// Holds client_credentials unless a caller sets another value.
        /// </summary>
        public string GrantType { get; set; } = "client_credentials";
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Resource { get; set; }
        public string RedirectUrl { get; set; }
        public string Scope { get; set; }
    }
}
