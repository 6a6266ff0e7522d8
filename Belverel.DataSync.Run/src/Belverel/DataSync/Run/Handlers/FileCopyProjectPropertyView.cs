/*
 * Lets a property grid edit a file copy step's source, destination, recursion and overwrite
 * settings. The view stores nothing itself: it reads each value from the handler and, on each
 * write, assigns it and then calls NotifyChanged.
 */
using Belverel.DataSync.Run.Models;
using System;
using Belverel.DataSync.Providers;
using System.ComponentModel;

namespace Belverel.DataSync.Run.Handlers
{
    public class FileCopyProjectPropertyView : ProjectPropertyView
    {
        /// <summary>
        /// Set once in the constructor to the handler also passed to the base class, and read by
        /// every property accessor.
        /// </summary>
        private readonly FileCopyStepHandler _handler = null;

        public FileCopyProjectPropertyView(FileCopyStepHandler handler)
            : base(handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// No Editor attribute is given, so the grid edits this as plain text.
        /// </summary>
        [Category("Configuration"), Description("Source file")]
        public String FromFileName
        {
            get { return _handler.FromFileName; }
            set { _handler.FromFileName = value; _handler.NotifyChanged(); }
        }

        [Category("Configuration"), Description("Destination file")]
        public String ToFileName
        {
            get { return _handler.ToFileName; }
            set { _handler.ToFileName = value; _handler.NotifyChanged();  }
        }

        [Category("Configuration"), Description("Recurse sub directories")]
        public bool Recursive
        {
            get { return _handler.Recursive; }
            set { _handler.Recursive = value; _handler.NotifyChanged(); }
        }

        [Category("Configuration"), Description("Overwrite existing files")]
        public bool Overwrite
        {
            get { return _handler.Overwrite; }
            set { _handler.Overwrite = value; _handler.NotifyChanged();}
        }
    }
}
