/*
 * Runs scheduled maintenance against the remote service. StartService puts basic or OAuth2
 * credentials on the shared request helper. Each Execute then posts a queue-maintenance request
 * followed by a log-maintenance request to paths under Settings.OuvviServiceUrl. The Startup flag
 * lets the queue request mark the first run after a start.
 */
using System;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library;
using Belverel.Console.Library.Services;

namespace Belverel.Console.Services
{
    public class AgentMaintenanceService : ConsoleService
    {
        /// <summary>
        /// True from StartService until an Execute gets through both posts, and sent as
        /// BeginQueueMaintenanceRequest.Startup.
        /// </summary>
        private bool Startup { get; set; }

        /// <summary>
        /// One helper per service instance that sends with default credentials and KeepAlive off;
        /// StartService may add basic credentials or OAuth2 settings, so it must run before
        /// Execute.
        /// </summary>
        private readonly HttpWebRequestHelper WebRequestHelper = new HttpWebRequestHelper
        {
            UseDefaultCredentials = true,
            KeepAlive = false
        };
        
        public AgentMaintenanceService(int id, string name, string agentName, Belverel.Console.Library.Interfaces.IServiceContainer container)
                : base(id, name, agentName, container)
        {
            ServiceType = ServiceTypeKey.Maintenance;
        }

        public override void StartService()
        {
            LogService.LogEvent(LogSeverity.Information, "AgentMaintenanceService.Start");

            //Basic Authorisation
            if(!string.IsNullOrEmpty(Settings.OuvviUsername))
            {
                WebRequestHelper.Credentials = new System.Net.NetworkCredential(Settings.OuvviUsername, Settings.OuvviPassword);
            }
            
            //OAuth2
            if (OAuthConfigurationService.IsConfigured)
            {
                WebRequestHelper.OAuth2Settings = new HttpWebRequestHelper.OAuth2Configuration
                {
                    AuthoriseUrl = OAuthConfigurationService.AuthoriseUrl,
                    TokenUrl = OAuthConfigurationService.TokenUrl,
                    ClientId = OAuthConfigurationService.ClientId,
                    ClientSecret = OAuthConfigurationService.ClientSecret,
                    Resource = OAuthConfigurationService.Resource,
                    RedirectUrl = OAuthConfigurationService.RedirectUrl,
                    Code = OAuthConfigurationService.Code,
                    Scope = OAuthConfigurationService.Scope,
                    GrantType = OAuthConfigurationService.GrantType,
                    AccessToken = OAuthConfigurationService.AccessToken,
                    RefreshToken = OAuthConfigurationService.RefreshToken,
                    TokenExpires = OAuthConfigurationService.TokenExpires,
                    TokenType = OAuthConfigurationService.TokenType,
                    OnTokenRefresh = new Action(() =>
                    {
                        // When the helper refreshes its token, the new access token, refresh token
                        // and expiry are copied back into the configuration and saved against the
                        // service URL, so a later start begins from the refreshed tokens.
                        OAuthConfigurationService.AccessToken = WebRequestHelper.OAuth2Settings.AccessToken;
                        OAuthConfigurationService.RefreshToken = WebRequestHelper.OAuth2Settings.RefreshToken;
                        OAuthConfigurationService.TokenExpires = WebRequestHelper.OAuth2Settings.TokenExpires;

                        OAuthConfigurationService.Save(Settings.OuvviServiceUrl);
                    }),
                };
            }

            // Marks the next Execute as the first run after a start.
            Startup = true;
        }

        public override void StopService()
        {
            LogService.LogEvent(LogSeverity.Information, "AgentMaintenanceService.Stop");
        }
        
        public override int Execute()
        { 
            // A fresh activity id per run groups the trace output of both maintenance requests.
            System.Diagnostics.Trace.CorrelationManager.ActivityId = Guid.NewGuid();

            var beginMaintenanceRequest = new BeginQueueMaintenanceRequest() { Startup = Startup, ServiceID = ID };
            WebRequestHelper.PostRequestAsJson(beginMaintenanceRequest, WebRequestHelper.CombinePaths(Settings.OuvviServiceUrl, "api/maintenance/queuemaintenance"));

            var beginLogMaintenanceRequest = new BeginLogMaintenanceRequest();
            WebRequestHelper.PostRequestAsJson(beginLogMaintenanceRequest, WebRequestHelper.CombinePaths(Settings.OuvviServiceUrl, "api/maintenance/logmaintenance"));

            // Cleared only after both posts return; if either post throws, the flag stays true and
            // the next run again reports a startup.
            Startup = false;
            
            // Always 0, as this service takes no queue items.
            return 0;
        }
    }
}
