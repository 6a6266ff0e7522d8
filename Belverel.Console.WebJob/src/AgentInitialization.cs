/*
 * Maps the web job's service interfaces to concrete types in the IoC container, mostly
 * agent-specific ones, so that later IoC lookups of these interfaces get these types.
 */
using System;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Services;
using Belverel.Console.Library.Security;
using Belverel.Console.Services;

namespace Belverel.Console.WebJob
{
    public static class AgentInitialization
    {
        /// <summary>
        /// Registers eleven interface-to-type pairs in a fixed list. Three of them (connection
        /// strings, OAuth configuration and settings) pass true as an extra argument, which the
        /// other eight leave out.
        /// </summary>
        public static void DefaultInitialization()
        {
            IoC.Register<IConnectionStringService, ConnectionStringService>(true);
            IoC.Register<IOAuthConfigurationService, AgentOAuthConfigurationService>(true);
            IoC.Register<IDataService, AgentDataService>();
            IoC.Register<IQueueService, AgentQueueService>();
            IoC.Register<ILogService, AgentLogService>();
            IoC.Register<ISettings, AgentSettingsService>(true);
            IoC.Register<ISecurityService, SecurityService>();
            IoC.Register<ISecurityKey, SecurityKeyService>();
            IoC.Register<IConnectionLibraryService, AgentConnectionLibraryService>();
            IoC.Register<IConsoleServiceControl, AgentConsoleServiceControl>();
            IoC.Register<IChangeSetService, AgentChangeSetService>();
        }
    }
}
