/*
 * Mirrors the download view for an HTTP upload step: the destination URL, local source file, user
 * name and password live on the handler. Each setter stores the value there and then calls
 * NotifyChanged.
 */
using Belverel.DataSync.Run.Models;
using System;
using Belverel.DataSync.Providers;
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Run.Handlers
{
    public class HttpFileUploadPropertyView : ProjectPropertyView
    {
        private readonly HttpFileUploadStepHandler _handler = null;

        public HttpFileUploadPropertyView(HttpFileUploadStepHandler handler)
            : base(handler)
        {
            _handler = handler;
        }

        [Category("Configuration"), Description("Url to Upload")]
        public String DestinationUrl
        {
            get { return _handler.DestinationUrl; }
            set { _handler.DestinationUrl = value; _handler.NotifyChanged(); }
        }

        /// <summary>
        /// OpenFileNameEditor is registered for this entry, pairing with the SaveFileNameEditor
        /// used for the download target.
        /// </summary>
        [Description("Local filename to upload to the server."), Category("Configuration"), Editor(typeof(OpenFileNameEditor),typeof(UITypeEditor))]
        public String Filename
        {
            get { return _handler.Filename; }
            set { _handler.Filename = value; _handler.NotifyChanged(); }
        }

        [Category("Configuration"), Description("Username"), Editor(typeof(UsernameEditor), typeof(UITypeEditor))]
        public String Username
        {
            get { return _handler.Username; }
            set { _handler.Username = value; _handler.NotifyChanged(); }
        }

        /// <summary>
        /// Hidden from the grid by Browsable(false), but still public and still calling
        /// NotifyChanged on write.
        /// </summary>
        [Browsable(false)]
        public String Password
        {
            get { return _handler.Password; }
            set { _handler.Password = value; _handler.NotifyChanged(); }
        }
    }
}
