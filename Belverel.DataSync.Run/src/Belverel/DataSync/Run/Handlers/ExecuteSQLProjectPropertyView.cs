/*
 * Presents a SQL execution step's connection string, timeout and command text for editing in a
 * property grid. Each read goes to the handler, and each write assigns the handler's value and
 * then calls NotifyChanged.
 */
using Belverel.DataSync.Providers.UI.TypeEditors;
using Belverel.DataSync.Run.Models;
using System;
using Belverel.DataSync.Providers;
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Run.Handlers
{
    public class ExecuteSQLProjectPropertyView : ProjectPropertyView
    {
        private readonly ExecuteSQLStepHandler _handler = null;

        public ExecuteSQLProjectPropertyView(ExecuteSQLStepHandler handler) : base(handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// MultiLineEditor is registered as the UITypeEditor, so the grid offers a multi-line
        /// editor for long connection strings.
        /// </summary>
        [Description("Database OleDB Connection String"), Editor(typeof(MultiLineEditor), typeof(UITypeEditor)), Category("Configuration")]
        public String ConnectionString
        {
            get { return _handler.ConnectionString; }
            set { _handler.ConnectionString = value; _handler.NotifyChanged(); }
        }

        [Category("Configuration"), Description("Database Command Timeout.")]
        public int CommandTimeOut
        {
            get { return _handler.CommandTimeOut; }
            // The number is passed through as given; zero or negative values are not rejected
            // here.
            set { _handler.CommandTimeOut = value; _handler.NotifyChanged(); }
        }

        [Description("Command to execute against the database."), Editor(typeof(MultiLineEditor), typeof(UITypeEditor)), Category("Configuration")]
        public string Command
        {
            get { return _handler.Command; }
            set { _handler.Command = value; _handler.NotifyChanged(); }
        }
    }
}
