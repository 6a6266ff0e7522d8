/*
 * Exposes a command step handler's settings as editable properties for a property grid, grouped
 * under the Configuration category. The view keeps no values of its own: every getter reads
 * straight from the handler, and every setter writes to the handler and then calls NotifyChanged
 * on it.
 */
using Belverel.DataSync.Run.Models;
using System;
using Belverel.DataSync.Providers;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Engine;

namespace Belverel.DataSync.Run.Handlers
{
    public class CmdProjectPropertyView : ProjectPropertyView
    {
        /// <summary>
        /// The same object the base constructor receives, held in its concrete type so the
        /// properties can reach its members.
        /// </summary>
        private readonly CmdStepHandler _handler;

        public CmdProjectPropertyView(CmdStepHandler handler)
            : base(handler)
        {
            _handler = handler;
        }

        [Description("Program Working Directory"), Editor(typeof(FileFolderEditor), typeof(UITypeEditor)), Category("Configuration")]
        public String WorkDir
        {
            get { return _handler.WorkDir; }
            // The value is assigned before NotifyChanged, so whatever that call triggers sees the
            // new value; nothing is checked, so null or empty text passes through unchanged.
            set { _handler.WorkDir = value; _handler.NotifyChanged(); }
        }

        [Category("Configuration"), Editor(typeof(FileNameEditor), typeof(UITypeEditor)), Description("Program to Execute")]
        public String Program
        {
            get { return _handler.Program; }
            set { _handler.Program = value; _handler.NotifyChanged(); }
        }

        [Description("Commandline Arguments"), Category("Configuration")]
        public String Arguments
        {
            get { return _handler.Arguments; }
            set { _handler.Arguments = value; _handler.NotifyChanged(); }
        }

        [Description("Hide window"), Category("Configuration")]
        public bool HiddenWindow
        {
            get { return _handler.HiddenWindow; }
            set { _handler.HiddenWindow = value; _handler.NotifyChanged(); }
        }
    }
}
