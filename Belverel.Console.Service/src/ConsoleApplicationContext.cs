/*
 * Runs the agent as a tray-icon application: it builds the icon, its menu and a details form, and
 * starts or stops an AgentQueueWorker created from the shared AgentServiceContainer. The
 * constructor stores the container, creates the components container and then calls SetUp, which
 * wires the menu and ends by calling Start or Stop. Start and Stop both reset the menu label and
 * tray icon. The form receives this object and drives it through IConsoleServiceControl. Exiting
 * stops the worker, closes the form, hides the icon and ends the message loop.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Belverel.Console.Library;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Services;

namespace Belverel.Console.Service
{
    /// <summary>
    /// Passed to FMain as IConsoleServiceControl, so the form and the tray menu share one worker
    /// and one settings container.
    /// </summary>
    internal class ConsoleApplicationContext : ApplicationContext, IConsoleServiceControl
    {
        #region Private Members

        /// <summary>
        /// Holds the connection settings that Title and IsConfigured read and SetInstance
        /// overwrites; every new worker is built from this same instance.
        /// </summary>
        private readonly AgentServiceContainer ServiceContainer;

        private NotifyIcon notifyIcon;
        private Icon StartIcon;
        private Icon RunningIcon;
        private Icon StoppedIcon;
        private ToolStripMenuItem StartStopMenuItem;
        /// <summary>
        /// Null until the first Start; each Start replaces it with a new worker.
        /// </summary>
        private AgentQueueWorker Worker;

        /// <summary>
        /// Combining a single path returns it unchanged, so this is simply the folder that contains
        /// this assembly.
        /// </summary>
        private string InstallDirectory
        {
            get
            {
                return System.IO.Path.Combine(new string[]
                {
                    System.IO.Path.GetDirectoryName(typeof(ConsoleApplicationContext).Assembly.Location)
                });
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Create an instance of <see cref="ConsoleApplicationContext"/>
        /// </summary>
        /// <param name="container"></param>
        /// <param name="broadcastMessageID"></param>
        /// <param name="start">If true start the service </param>
        public ConsoleApplicationContext(AgentServiceContainer container, int broadcastMessageID, bool start)
        {
            ServiceContainer = container;
            BroadcastMessageID = broadcastMessageID;

            // Must run before SetUp, because SetUp registers the tray icon with components, and
            // Dispose releases it through that container.
            InitializeContext();
            SetUp(start);
        }

        private void SetUp(bool start)
        {
            // The form is created but not shown here; it is shown only from the menu or by a
            // double-click.
            MainForm = new FMain(this);

            // The icons load from embedded resources, so these names must match the resource names
            // in the assembly.
            StartIcon = new Icon(typeof(Program).Assembly.GetManifestResourceStream("Belverel.Console.Service.Resources.AppStart.ico"));
            RunningIcon = new Icon(typeof(Program).Assembly.GetManifestResourceStream("Belverel.Console.Service.Resources.AppRunning.ico"));
            StoppedIcon = new Icon(typeof(Program).Assembly.GetManifestResourceStream("Belverel.Console.Service.Resources.AppStopped.ico"));

            // Initialize icon and menu
            this.notifyIcon = new NotifyIcon(this.components);
            this.notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            this.notifyIcon.Icon = StartIcon;
            // NotifyIcon does not accept tooltip text longer than 63 characters, so a 70-character
            // title keeps only its first 63.
            this.notifyIcon.Text = this.Title.Length > 63 ? this.Title.Substring(0, 63) : this.Title;
            this.notifyIcon.Visible = true;

            // Attach Events
            StartStopMenuItem = this.ToolStripMenuItemWithHandler("Start/Stop Service", serviceItem_Click);
            StartStopMenuItem.Font = new Font(StartStopMenuItem.Font, FontStyle.Bold);

            notifyIcon.ContextMenuStrip.Items.Add(this.ToolStripMenuItemWithHandler("Show &Details", showFormItem_Click));
            notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

            notifyIcon.ContextMenuStrip.Items.Add(StartStopMenuItem);
            notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

            notifyIcon.ContextMenuStrip.Items.Add(this.ToolStripMenuItemWithHandler("&Exit", exitItem_Click));

            // Doubleclick event
            notifyIcon.DoubleClick += notifyIcon_DoubleClick;
            notifyIcon.MouseUp += notifyIcon_MouseUp;

            // With no worker yet, Stop only sets the stopped label and icon.
            if (start)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }

        private void exitItem_Click(object sender, EventArgs e)
        {
            // ExitThread leads to ExitThreadCore, which calls Stop again; the guard in Stop skips
            // StopService once the worker reports Stopped.
            Stop();
            ExitThread();
        }

        /// <summary>
        /// Closes the form, removes the tray icon and stops the worker before the base class ends
        /// the message loop.
        /// </summary>
        protected override void ExitThreadCore()
        {
            var form = (FMain)this.MainForm;
            if (form != null) form.Close();

            // Hiding the icon before exit keeps a stale icon from staying in the tray.
            notifyIcon.Visible = false;
            Stop();
            base.ExitThreadCore();
        }

        void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            showFormItem_Click(sender, e);
        }

        void notifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                this.notifyIcon.ContextMenuStrip.Show();
            }
        }

        private ToolStripMenuItem ToolStripMenuItemWithHandler(string displayText, EventHandler eventHandler)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(displayText);
            if (eventHandler != null) { item.Click += eventHandler; }
            return item;
        }

        #endregion

        #region MenuItems

        void showFormItem_Click(object sender, EventArgs e)
        {
            var form = (FMain)this.MainForm;
            if (form != null) form.ShowForm();
        }

        void serviceItem_Click(object sender, EventArgs e)
        {
            // Stops when a worker exists and has not stopped; otherwise it starts, including
            // before any worker exists.
            if (Worker != null && !Worker.Stopped)
            {
                Stop();
            }
            else
            {
                Start();
            }
        }

        private void Start()
        {
            try
            {
                // The message is traced before the worker starts, so it also appears when starting
                // fails.
                AddMessage("Service Started.");
                Worker = new AgentQueueWorker(ServiceContainer);
                Worker.StartService();

                StartStopMenuItem.Text = "Stop Service";
                notifyIcon.Icon = RunningIcon;
            }
            catch (Exception ex)
            {
                // A failure leaves the menu label and icon in their previous state and only traces
                // the message.
                AddMessage(ex.Message);
            }
        }

        private void Stop()
        {
            if (Worker != null && !Worker.Stopped)
            {
                AddMessage("Stopping Services");
                Worker.StopService();
            }

            // These lines run whether or not a worker was stopped.
            StartStopMenuItem.Text = "Start Service";
            notifyIcon.Icon = StoppedIcon;
        }

        private void AddMessage(string message)
        {
            // Messages go only to the registered Trace listeners.
            Trace.WriteLine(message);
        }

        #endregion

        #region IServiceControl Interface

        /// <summary>
        /// Set once by the constructor from the value the caller passes in.
        /// </summary>
        public int BroadcastMessageID { get; private set; }

        /// <summary>
        /// Builds the title from the base name plus the settings. With no URL it is the bare base
        /// name. With a URL but no dependency it adds (path/agent), and with a dependency it adds
        /// (path/agent-dependency).
        /// </summary>
        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(ServiceContainer.OuvviServiceUrl))
                {
                    return "Ouvvi Agent";
                }

                if (string.IsNullOrEmpty(ServiceContainer.DependencyName))
                {
                    return "Ouvvi Agent (" + StringHelper.UrlToFilePath(ServiceContainer.OuvviServiceUrl) + "/" + ServiceContainer.AgentName + ")";
                }

                return "Ouvvi Agent (" + StringHelper.UrlToFilePath(ServiceContainer.OuvviServiceUrl) + "/" + ServiceContainer.AgentName + "-" + ServiceContainer.DependencyName + ")";
            }
        }

        /// <summary>
        /// A worker with its Stop flag set also counts as not running, while serviceItem_Click
        /// checks only Stopped.
        /// </summary>
        public bool Running { get { return Worker != null && !(Worker.Stopped || Worker.Stop); } }

        /// <summary>
        /// Only the URL decides this; the agent name and client settings are not checked.
        /// </summary>
        public bool IsConfigured { get { return !string.IsNullOrEmpty(ServiceContainer.OuvviServiceUrl); } }

        void IConsoleServiceControl.Start()
        {
            Start();
        }

        void IConsoleServiceControl.Stop()
        {
            Stop();
        }

        void IConsoleServiceControl.Exit()
        {
            Stop();
            ExitThread();
        }

        /// <summary>
        /// Overwrites all five settings on the shared container and refreshes the tooltip; it does
        /// not start or restart the worker.
        /// </summary>
        void IConsoleServiceControl.SetInstance(string ouvviServiceUrl, string agentName, string dependencyName, string clientId, string clientSecret)
        {
            ServiceContainer.OuvviServiceUrl = ouvviServiceUrl;
            ServiceContainer.AgentName = agentName;
            ServiceContainer.DependencyName = dependencyName;
            ServiceContainer.ClientId = clientId;
            ServiceContainer.ClientSecret = clientSecret;

            notifyIcon.Text = Title.Length > 63 ? Title.Substring(0, 63) : Title;
        }

        #endregion

        #region Generated Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the tray icon, so disposing it also disposes the icon.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
        }

        private void InitializeContext()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
