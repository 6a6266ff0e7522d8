using System;
using System.Configuration;
using System.Threading;
using System.Windows.Forms;
using Belverel.Console.Library;
using Belverel.Console.Services;

namespace Belverel.Console.Service
{
    /// <summary>
    /// The Ouvvi agent: a tray program that polls the server named by /url (or OuvviServiceUrl in the
    /// config) for the services registered to the agent (/agent, AgentName, or the machine name) and runs
    /// them. A second start of the same instance asks the running one to show its details and ends.
    /// </summary>
    internal static class Program
    {
        private const string BROADCAST_MESSAGE = "Belverel.Console.Service.ShowDetails";

        [STAThread]
        private static int Main(string[] args)
        {
            var options = Options.Parse(args);

            var container = new AgentServiceContainer
            {
                OuvviServiceUrl = FirstOf(options.Url, ConfigurationManager.AppSettings["OuvviServiceUrl"]),
                AgentName = FirstOf(options.Agent, ConfigurationManager.AppSettings["AgentName"], Environment.MachineName),
                DependencyName = FirstOf(options.Dependency, ConfigurationManager.AppSettings["DependencyName"]),
                ClientId = FirstOf(options.ClientId, ConfigurationManager.AppSettings["ClientId"]),
                ClientSecret = FirstOf(options.ClientSecret, ConfigurationManager.AppSettings["ClientSecret"])
            };

            Initialization.DefaultInitialization(container);

            var broadcastMessageID = RegisterBroadcastMessage(BROADCAST_MESSAGE + (options.Instance ?? string.Empty));

            using (var mutex = new Mutex(true, "Belverel.Console.Service." + (options.Instance ?? "Default"), out var createdNew))
            {
                if (!createdNew)
                {
                    PostBroadcastMessage(broadcastMessageID);
                    return 1;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new ConsoleApplicationContext(container, broadcastMessageID, options.Start));
            }

            return 0;
        }

        private static string FirstOf(params string[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrEmpty(value))
                    return value;
            }
            return null;
        }

        /// <summary>
        /// user32 is Windows only: elsewhere there is no broadcast and the ID is 0.
        /// </summary>
        private static int RegisterBroadcastMessage(string name)
        {
            try
            {
                return WinApi.RegisterWindowMessage(name);
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }

        private static void PostBroadcastMessage(int messageID)
        {
            if (messageID == 0)
                return;

            try
            {
                WinApi.PostMessage((IntPtr)WinApi.HWND_BROADCAST, messageID, IntPtr.Zero, IntPtr.Zero);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }
    }
}
