/*
 * Builds the agent flavour of each service that the base ServiceContainer requests through its
 * protected factory overrides. The five public properties carry the agent's settings and must be
 * set before the connection-string and OAuth factories run, because those values are read when the
 * services are created. Most other factories pass the container's ConnectionStringService and
 * OAuthConfigurationService into their agent service, so those two are the shared inputs. Services
 * the agent has no implementation for throw NotSupportedException.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Security;

namespace Belverel.Console.Services
{
    public class AgentServiceContainer : ServiceContainer, IServiceContainer
    {
        public string OuvviServiceUrl { get; set; }
        public string AgentName { get; set; }
        public string DependencyName { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// Only OuvviServiceUrl, AgentName and DependencyName are used here; the client credentials
        /// go to the OAuth factory instead.
        /// </summary>
        protected override IConnectionStringService GetConnectionStringService()
        {
            return new AgentConnectionStringService(OuvviServiceUrl, AgentName, DependencyName);
        }

        protected override IOAuthConfigurationService GetOAuthConfigurationService()
        {
            return new AgentOAuthConfigurationService(ConnectionStringService, ClientId, ClientSecret);
        }
        
        /// <summary>
        /// Passing LogService means building the data service also draws on GetLogService.
        /// </summary>
        protected override IDataService GetDataService()
        {
            return new AgentDataService(ConnectionStringService, OAuthConfigurationService, LogService);
        }
        
        /// <summary>
        /// The queue service is built without the shared connection or OAuth inputs.
        /// </summary>
        protected override IQueueService GetQueueService()
        {
            return new AgentQueueService();
        }

        protected override ILogService GetLogService()
        {
            return new AgentLogService(ConnectionStringService, OAuthConfigurationService);
        }

        protected override ISettings GetSettingsService()
        {
            return new AgentSettingsService(ConnectionStringService, OAuthConfigurationService);
        }

        protected override IConnectionLibraryService GetConnectionLibraryService()
        {
            return new AgentConnectionLibraryService(ConnectionStringService, OAuthConfigurationService);
        }

        protected override IConsoleServiceControl GetConsoleControlService()
        {
            return new AgentConsoleServiceControl(ConnectionStringService,OAuthConfigurationService);
        }

        protected override IChangeSetService GetChangeSetService()
        {
            return new AgentChangeSetService(ConnectionStringService, OAuthConfigurationService);
        }

        /// <summary>
        /// Each call builds a new AgentSecurityKeyService, which rereads the key files from disk;
        /// the key source for the generic layer comes from the base SecurityKeyService member.
        /// </summary>
        protected override ISecurityService GetSecurityService()
        {
            return new SecurityService(
                new DefaultSecurityService(
                    new AgentSecurityKeyService(ConnectionStringService),
                    new GenericSecurityService(SecurityKeyService)
                )
            );
        }

        /// <summary>
        /// Differs from GetSecurityService only in handing SecurityKeyServiceForDataSync to the
        /// generic layer.
        /// </summary>
        protected override ISecurityService GetSecurityServiceForDataSync()
        {
            return new SecurityService(
                new DefaultSecurityService(
                    new AgentSecurityKeyService(ConnectionStringService),
                    new GenericSecurityService(SecurityKeyServiceForDataSync)
                )
            );
        }

        /// <summary>
        /// This and the following data and authentication factories have no agent implementation,
        /// so any request for them fails with NotSupportedException.
        /// </summary>
        protected override ISettingsDataService GetSettingsDataService()
        {
            throw new System.NotSupportedException();
        }

        protected override ISqlQueryStatement GetSqlQueryStatementService()
        {
            throw new System.NotSupportedException();
        }

        protected override IStoreTableDataService GetStoreTableDataService()
        {
            throw new System.NotSupportedException();
        }

        protected override IWebStoreDataService GetWebStoreDataService()
        {
            throw new System.NotSupportedException();
        }

        protected override IUserAuthenticationService GetUserAuthenticationService()
        {
            throw new System.NotSupportedException();
        }

    }
}
