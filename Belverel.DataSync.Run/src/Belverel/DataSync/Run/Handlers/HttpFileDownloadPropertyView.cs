/*
 * Maps an HTTP download step's URL, target file and credentials onto property grid entries. Each
 * entry forwards reads to the handler and, on write, assigns the handler's value and calls
 * NotifyChanged.
 */
using System;
using System.ComponentModel;
using Belverel.DataSync.Providers;
using System.Drawing.Design;

namespace Belverel.DataSync.Run.Handlers
{
    public class HttpFileDownloadPropertyView : ProjectPropertyView
    {
        private readonly HttpFileDownloadStepHandler _handler = null;

        public HttpFileDownloadPropertyView(HttpFileDownloadStepHandler handler)
            : base(handler)
        {
            _handler = handler;
        }

        [Description("Source Url to Download"), Category("Configuration")]
        public String SourceUrl
        {
            get { return _handler.SourceUrl; }
            set { _handler.SourceUrl = value; _handler.NotifyChanged(); }
        }

        [Category("Configuration"), Description("Local filename to Save the downloaded file"), Editor(typeof(SaveFileNameEditor),typeof(UITypeEditor))]
        public String Filename
        {
            get { return _handler.Filename; }
            set { _handler.Filename = value; _handler.NotifyChanged(); }
        }

        /// <summary>
        /// UsernameEditor is registered as this entry's UITypeEditor.
        /// </summary>
        [Category("Configuration"), Description("Username"), Editor(typeof(UsernameEditor), typeof(UITypeEditor))]
        public String Username
        {
            get { return _handler.Username; }
            set { _handler.Username = value; _handler.NotifyChanged(); }
        }

        /// <summary>
        /// Browsable(false) hides the password from the property grid, yet it stays a public
        /// property whose setter still calls NotifyChanged, so code can still read and change it
        /// through the view.
        /// </summary>
        [Browsable(false)]
        public String Password
        {
            get { return _handler.Password; }
            set { _handler.Password = value; _handler.NotifyChanged(); }
        }
    }
}
