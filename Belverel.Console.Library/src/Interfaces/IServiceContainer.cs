/*
 * Exposes one object that hands out shared services by interface, so callers reach logging,
 * queueing, settings, data, email, authentication and security through a single reference
 * identified by InstanceId.
 */
using System;

namespace Belverel.Console.Library.Interfaces
{
  public interface IServiceContainer
  {
    Guid InstanceId { get; }
    IChangeSetService ChangeSetService { get; }
    IConnectionLibraryService ConnectionLibraryService { get; }
    IConnectionStringService ConnectionStringService { get; }
    IConsoleServiceControl ConsoleControlService { get; }
    IDataService DataService { get; }
    IDiscoveryService DiscoveryService { get; }
    ILogService LogService { get; }
    IOAuthConfigurationService OAuthConfigurationService { get; }
    IQueueService QueueService { get; }
    ISecurityService SecurityService { get; }
    /// <summary>
    /// This is a second ISecurityService beside SecurityService; both share one contract, so
    /// callers must pick the property that matches the data they handle.
    /// </summary>
    ISecurityService SecurityServiceForDataSync { get; }
    ISettingsDataService SettingsDataService { get; }
    ISettings SettingsService { get; }
    ISqlQueryStatement SqlQueryStatementService { get; }
    IWebStoreDataService WebStoreDataService { get; }
    IStoreTableDataService StoreTableDataService { get; }
    IEmailService EmailService { get; }
    IUserAuthenticationService UserAuthenticationService { get; }
  }
}
