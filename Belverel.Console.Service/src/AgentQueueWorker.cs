using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Factories;
using Belverel.Console.Library.Services;
using Belverel.Console.Services;

namespace Belverel.Console.Service
{
    /// <summary>
    /// Runs the services the server has registered for this agent: reads them (api/list/services/in),
    /// builds each with ServiceHandlerFactory, starts it and calls Execute on its own thread until stopped.
    /// A queue service polls again at once after work and after one second when idle; the maintenance
    /// service runs once per AgentMaintenanceServiceInterval. Each service checks in with the server once
    /// per interval. Errors are logged and the service goes on after a short wait.
    /// </summary>
    internal class AgentQueueWorker
    {
        private const int DEFAULT_SERVICE_INTERVAL = 30;
        private const int DEFAULT_MAINTENANCE_INTERVAL = 300;
        private static readonly TimeSpan IdleWait = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan ErrorWait = TimeSpan.FromSeconds(5);

        private readonly AgentServiceContainer Container;
        private readonly List<Thread> Threads = new List<Thread>();
        private readonly ManualResetEvent StopEvent = new ManualResetEvent(false);
        private Thread MainThread;

        public AgentQueueWorker(AgentServiceContainer container)
        {
            Container = container;
            Stopped = true;
        }

        /// <summary>
        /// True once a stop has been asked for.
        /// </summary>
        public bool Stop { get; private set; }

        /// <summary>
        /// True when no service thread runs.
        /// </summary>
        public bool Stopped { get; private set; }

        public void StartService()
        {
            if (string.IsNullOrEmpty(Container.OuvviServiceUrl))
                throw new InvalidOperationException("The agent has no server: start it with /url <server> or set OuvviServiceUrl.");

            Stop = false;
            Stopped = false;
            StopEvent.Reset();

            MainThread = new Thread(Run) { IsBackground = true, Name = "AgentQueueWorker" };
            MainThread.Start();
        }

        public void StopService()
        {
            Stop = true;
            StopEvent.Set();
        }

        /// <summary>
        /// Waits until every service thread has ended.
        /// </summary>
        public bool WaitForStop(TimeSpan timeout)
        {
            return MainThread == null || MainThread.Join(timeout);
        }

        private void Run()
        {
            try
            {
                ICollection<Library.Entities.Service> services = null;

                // The server may not be up yet: the list is asked for again until it answers.
                while (!Stop && services == null)
                {
                    try
                    {
                        services = Container.DataService.ServicesGetList(Container.AgentName);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError($"AgentQueueWorker: cannot read the services of agent '{Container.AgentName}' from {Container.OuvviServiceUrl}: {e.Message}");
                        StopEvent.WaitOne(ErrorWait);
                    }
                }

                if (services != null)
                {
                    Trace.TraceInformation($"AgentQueueWorker: {services.Count} service(s) for agent '{Container.AgentName}'.");

                    foreach (var service in services)
                    {
                        if (service.StartMode == ServiceStartMode.Disabled)
                            continue;

                        var handler = ServiceHandlerFactory.GetHandler(Container, service);
                        if (handler == null)
                        {
                            Trace.TraceError($"AgentQueueWorker: no service handler for '{service.Type}'.");
                            continue;
                        }

                        var thread = new Thread(() => RunService(service, handler)) { IsBackground = true, Name = service.Name };
                        Threads.Add(thread);
                        thread.Start();
                    }
                }

                foreach (var thread in Threads)
                    thread.Join();
            }
            finally
            {
                Threads.Clear();
                Stopped = true;
            }
        }

        private int GetInterval(ConsoleService handler)
        {
            var key = handler.ServiceType == ServiceTypeKey.Maintenance ? SettingKey.AgentMaintenanceServiceInterval : SettingKey.AgentServiceInterval;
            var fallback = handler.ServiceType == ServiceTypeKey.Maintenance ? DEFAULT_MAINTENANCE_INTERVAL : DEFAULT_SERVICE_INTERVAL;
            try
            {
                var value = Container.SettingsService.GetSetting(key, fallback);
                return value > 0 ? value : fallback;
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        private void RunService(Library.Entities.Service service, ConsoleService handler)
        {
            try
            {
                handler.StartService();
                Container.DataService.ServiceStart(service);
            }
            catch (Exception e)
            {
                Trace.TraceError($"AgentQueueWorker: service '{service.Name}' did not start: {e.Message}");
            }

            var interval = TimeSpan.FromSeconds(GetInterval(handler));
            var lastCheckPoint = DateTime.UtcNow;

            while (!Stop)
            {
                try
                {
                    var count = handler.Execute();

                    if (DateTime.UtcNow - lastCheckPoint >= interval)
                    {
                        Container.DataService.ServiceCheckPoint(service);
                        lastCheckPoint = DateTime.UtcNow;
                    }

                    if (handler.ServiceType == ServiceTypeKey.Maintenance)
                        StopEvent.WaitOne(interval);
                    else if (count == 0)
                        StopEvent.WaitOne(IdleWait);
                }
                catch (Exception e)
                {
                    Trace.TraceError($"AgentQueueWorker: service '{service.Name}': {e.Message}");
                    StopEvent.WaitOne(ErrorWait);
                }
            }

            try
            {
                handler.StopService();
                Container.DataService.ServiceStop(service);
            }
            catch (Exception e)
            {
                Trace.TraceError($"AgentQueueWorker: service '{service.Name}' did not stop cleanly: {e.Message}");
            }
        }
    }
}
