/*
 * Wakes waiting agents in three ways. It writes the current UTC file time into a lock file named
 * after the instance id in the temp path, signals the named event for that instance, and
 * broadcasts Wake with the dependency to every SignalR client. Errors derived from SystemException
 * are logged, not rethrown.
 */
using System;
using System.IO;
using System.Web.Mvc;
using Microsoft.AspNet.SignalR;
using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Web.Hubs
{
    [AllowAnonymous]
    public class NotificationHub : Hub
    {
        public static void WakeSleepingAgents(IConsoleServiceControl controlService, string dependency, Guid instanceId)
        {
            try
            {
                var tempFile = Path.Combine(OuvviPath.GetTempPath(), $"Ouvvi-{instanceId}.lock");

                var time = DateTime.UtcNow;
                var fileTime = time.ToFileTimeUtc();
                File.WriteAllText(tempFile, fileTime.ToString());

                NamedEvent.Get(instanceId).Set();

                var context = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();

                // A null hub context skips the broadcast without raising an error.
                context?.Clients.All.Wake(dependency);
            }
            catch (SystemException ex)
            {
                DependencyResolver.Current.GetService<IServiceContainer>()?.LogService?.LogEvent(ex);
            }
        }
    }
}
