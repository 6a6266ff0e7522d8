using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// The kinds of background service an agent runs.
    /// </summary>
    public enum ServiceTypeKey
    {
        Queue = 0,
        Maintenance = 1
    }

    /// <summary>
    /// Base of the background services an agent runs: started once, then Execute is called repeatedly and
    /// returns how many items it handled.
    /// </summary>
    public abstract class ConsoleService
    {
        public int ID { get; private set; }
        public string Name { get; private set; }
        public string DependencyName { get; private set; }
        public ServiceTypeKey ServiceType { get; protected set; }

        protected ISettings Settings { get; private set; }
        protected IDataService DataService { get; private set; }
        protected ILogService LogService { get; private set; }
        protected IOAuthConfigurationService OAuthConfigurationService { get; private set; }

        protected ConsoleService(int id, string name, string dependencyName, IServiceContainer container)
        {
            ID = id;
            Name = name;
            DependencyName = dependencyName;
            Settings = container.SettingsService;
            DataService = container.DataService;
            LogService = container.LogService;
            OAuthConfigurationService = container.OAuthConfigurationService;
        }

        public abstract void StartService();

        public abstract void StopService();

        public abstract int Execute();
    }
}
