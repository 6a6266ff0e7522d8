using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Logging;
using Belverel.Console.Library.Queue;
using Belverel.Console.Library.Security;
using Belverel.Console.Library.Services;
using System;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Container to Get Services from
    /// </summary>
    public class ServiceContainer : IServiceContainer
    {
        /// <summary>
        /// Each service is created lazily on first access and cached; the container is not
        /// synchronised, so concurrent first access can create a service twice.
        /// </summary>
        private IConnectionStringService _connectionStringService;
        private ISettings _settingsService;
        private IDiscoveryService _discoveryService;
        private ISettingsDataService _settingsDataService;
        private IDataService _dataService;
        private IQueueService _queueService;
        private ILogService _logService;
        private IConnectionLibraryService _connectionLibraryService;
        private ISecurityKey _securityKeyService;
        private ISecurityKey _securityKeyServiceForDataSync;
        private ISecurityService _securityService;
        private ISecurityService _securityServiceForDataSync;
        private IConsoleServiceControl _consoleControlService;
        private IWebStoreDataService _webStoreDataService;
        private ISqlQueryStatement _sqlQueryStatementService;
        private IChangeSetService _changeSetService;
        private IOAuthConfigurationService _oAuthConfigurationService;
        private IStoreTableDataService _storeTableDataService;
        private IEmailService _emailService;
        private IUserAuthenticationService _userAuthenticationService;
        private Guid _instanceId;
        private bool _instanceIdIsSet;

        /// <summary>
        /// A unique instance Id read from the system settings.
        /// </summary>
        public Guid InstanceId
        {
            // The id is cached only once it is non-empty, so an unset setting is re-read on every
            // access until it is stored.
            get
            {
                if (_instanceIdIsSet)
                    return _instanceId;

                _instanceId = DataService.GetSystemSetting<Guid>(SystemSettingKey.InstanceId, Guid.Empty);
                _instanceIdIsSet = _instanceId != Guid.Empty;

                return _instanceId;
            }
        }

        /// <summary>
        /// Connection string service, manages configurable Project credentials
        /// </summary>
        public IConnectionStringService ConnectionStringService => _connectionStringService ?? (_connectionStringService = GetConnectionStringService());

        /// <summary>
        /// Settings Data Service, used to get acces to settings from the settings database
        /// </summary>
        public ISettingsDataService SettingsDataService => _settingsDataService ?? (_settingsDataService = GetSettingsDataService());

        /// <summary>
        ///  Settings Service, allows the consuming service to access settings
        /// </summary>
        public ISettings SettingsService => _settingsService ?? (_settingsService = GetSettingsService());

        /// <summary>
        /// The Data service contains all the data access methods
        /// </summary>
        public IDataService DataService => _dataService ?? (_dataService = GetDataService());

        /// <summary>
        /// Queue service for project execution
        /// </summary>
        public IQueueService QueueService => _queueService ?? (_queueService = GetQueueService());

        /// <summary>
        /// The Log service for logging Project Execution logs
        /// </summary>
        public ILogService LogService => _logService ?? (_logService = GetLogService());

        /// <summary>
        /// The Connection Library service is used for managing core connection strings in the library
        /// </summary>
        public IConnectionLibraryService ConnectionLibraryService => _connectionLibraryService ?? (_connectionLibraryService = GetConnectionLibraryService());

        /// <summary>
        /// The Security Key service will allow retreival of the correct encryption keys
        /// </summary>
        public ISecurityKey SecurityKeyService => _securityKeyService ?? (_securityKeyService = GetSecurityKeyService());

        /// <summary>
        /// The Security Key Service used for Securing Data in DataSync
        /// </summary>
        public ISecurityKey SecurityKeyServiceForDataSync => _securityKeyServiceForDataSync ?? (_securityKeyServiceForDataSync = GetSecurityKeyServiceForDataSync());

        /// <summary>
        /// Provides basic methods to encrypt and decrypt secure data.
        /// </summary>
        public ISecurityService SecurityService => _securityService ?? (_securityService = GetSecurityService());

        /// <summary>
        /// Provides basic methods to encrypt and decrypt secure data for DataSync.
        /// </summary>
        public ISecurityService SecurityServiceForDataSync => _securityServiceForDataSync ?? (_securityServiceForDataSync = GetSecurityServiceForDataSync());

        /// <summary>
        /// Console Service Control.
        /// </summary>
        public IConsoleServiceControl ConsoleControlService => _consoleControlService ?? (_consoleControlService = GetConsoleControlService());

        /// <summary>
        /// Discovery Service
        /// </summary>
        public IDiscoveryService DiscoveryService => _discoveryService ?? (_discoveryService = GetDiscoveryService());

        /// <summary>
        /// Service for working with Web stores
        /// </summary>
        public IWebStoreDataService WebStoreDataService => _webStoreDataService ?? (_webStoreDataService = GetWebStoreDataService());

        /// <summary>
        /// Service for generation of SQL Script
        /// </summary>
        public ISqlQueryStatement SqlQueryStatementService => _sqlQueryStatementService ?? (_sqlQueryStatementService = GetSqlQueryStatementService());

        /// <summary>
        /// Service to retrieve changeset that can be used to trigger external actions
        /// </summary>
        public IChangeSetService ChangeSetService => _changeSetService ?? (_changeSetService = GetChangeSetService());

        /// <summary>
        /// Service to retrieve configured OAuth details.
        /// </summary>
        public IOAuthConfigurationService OAuthConfigurationService => _oAuthConfigurationService ?? (_oAuthConfigurationService = GetOAuthConfigurationService());

        /// <summary>
        /// Store Table Data service
        /// </summary>
        public IStoreTableDataService StoreTableDataService => _storeTableDataService ?? (_storeTableDataService = GetStoreTableDataService());

        /// <summary>
        /// Service to send email
        /// </summary>
        public IEmailService EmailService => _emailService ?? (_emailService = GetEmailService());

        /// <summary>
        /// Service to handle User Authentication
        /// </summary>
        public IUserAuthenticationService UserAuthenticationService => _userAuthenticationService ?? (_userAuthenticationService = GetUserAuthenticationService());

        /// <summary>
        /// Falls back to SMTP when settings are not yet configured, since the Graph flag cannot be
        /// read then.
        /// </summary>
        protected virtual IEmailService GetEmailService()
        {
            if (SettingsService.IsConfigured == false)
                return new SmtpEmailService(SettingsService, SecurityService);

            if (SettingsService.GetSetting<bool>(SettingKey.UseGraphEmail))
                return new GraphEmailService(SettingsService, SecurityService);

            return new SmtpEmailService(SettingsService, SecurityService);
        }

        protected virtual IConnectionStringService GetConnectionStringService()
        {
            return new ConnectionStringService();
        }

        protected virtual ISettingsDataService GetSettingsDataService()
        {
            return new DbSettingsAccess(ConnectionStringService);
        }

        protected virtual ISettings GetSettingsService()
        {
            return new Settings(ConnectionStringService, SettingsDataService);
        }

        protected virtual IDataService GetDataService()
        {
            // Data access depends on connection strings, settings and the SQL statement provider,
            // which are all resolved through this container.
            return new DbAccess(ConnectionStringService, SettingsService, SqlQueryStatementService);
        }

        protected virtual IQueueService GetQueueService()
        {
            return new QueueService(SettingsService, DataService, LogService);
        }

        protected virtual ILogService GetLogService()
        {
            return new LogService(SettingsService, DataService);
        }

        protected virtual IConnectionLibraryService GetConnectionLibraryService()
        {
            return new ConnectionLibraryService(DataService);
        }

        protected virtual ISecurityKey GetSecurityKeyService()
        {
            return new SecurityKeyService();
        }

        protected virtual ISecurityKey GetSecurityKeyServiceForDataSync()
        {
            return new SecurityKeyServiceForDataSync();
        }

        /// <summary>
        /// Wraps the generic key-based service so encryption uses the console security keys.
        /// </summary>
        protected virtual ISecurityService GetSecurityService()
        {
            return new SecurityService(new DefaultSecurityService(ConnectionStringService, DataService, new GenericSecurityService(SecurityKeyService)));
        }

        /// <summary>
        /// Same chain as the console security service but keyed with the DataSync keys; data
        /// encrypted with one cannot be read with the other.
        /// </summary>
        protected virtual ISecurityService GetSecurityServiceForDataSync()
        {
            return new SecurityService(new DefaultSecurityService(ConnectionStringService, DataService, new GenericSecurityService(SecurityKeyServiceForDataSync)));
        }

        protected virtual IConsoleServiceControl GetConsoleControlService()
        {
            return new ConsoleServiceControl(SettingsService, DataService);
        }

        protected virtual IDiscoveryService GetDiscoveryService()
        {
            return new DiscoveryService(DataService, SettingsService, LogService);
        }

        protected virtual IWebStoreDataService GetWebStoreDataService()
        {
            return new WebStoreDataService(SettingsService);
        }

        protected virtual ISqlQueryStatement GetSqlQueryStatementService()
        {
            return new SqlServerFullQueryStatementProvider();
        }

        protected virtual IChangeSetService GetChangeSetService()
        {
            return new ChangeSetService(ConnectionStringService, LogService, SettingsService);
        }

        /// <summary>
        /// Returns null by default; OAuthConfigurationService stays null and is re-evaluated on
        /// each access unless a subclass overrides this.
        /// </summary>
        protected virtual IOAuthConfigurationService GetOAuthConfigurationService()
        {
            return null;
        }

        protected virtual IStoreTableDataService GetStoreTableDataService()
        {
            return new StoreTableDataService(ConnectionStringService, SettingsService, LogService, SecurityService);
        }

        protected virtual IUserAuthenticationService GetUserAuthenticationService()
        {
            if (SettingsService.IsConfigured == false)
            {
                // DataService is not configured, so we don't have access to the Settings table settings.
                // assume windows authentication
                return new WindowsUserAuthenticationService(DataService, LogService);
            }

            // Query Auth mode to load correct authetication module
            switch (DataService.GetSystemSetting<AuthMode>(SystemSettingKey.AuthMode, AuthMode.Windows))
            {
                case AuthMode.Forms:
                    return new FormsUserAuthenticationService(DataService, LogService);
                case AuthMode.WindowsForms:
                    return new WindowsFormsUserAuthenticationService(DataService, LogService);
                case AuthMode.AzureAD:
                    return new AzureADUserAuthenticationService(ConnectionStringService, DataService, LogService, SecurityService);
                // Any unrecognised auth mode also falls back to Windows authentication.
                default:
                    return new WindowsUserAuthenticationService(DataService, LogService);
            }
        }
    }
}
