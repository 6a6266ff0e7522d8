/*
 * Exposes the single file name setting of a file delete step to a property grid, reading it from
 * the handler and writing it back followed by NotifyChanged.
 */
using Belverel.DataSync.Run.Models;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Run.Handlers
{
    public class FileDeleteProjectPropertyView : ProjectPropertyView
    {
        private readonly FileDeleteStepHandler _handler = null;

        public FileDeleteProjectPropertyView(FileDeleteStepHandler handler) : base(handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// FileNameEditor is registered as the grid's UITypeEditor for this value.
        /// </summary>
        [Description("File to Delete (Wildcard supportted)"), Editor(typeof(FileNameEditor), typeof(UITypeEditor)), Category("Configuration")]
        public String FileName
        {
            get { return _handler.FileName; }
            set { _handler.FileName = value; _handler.NotifyChanged(); }
        }
    }
}
